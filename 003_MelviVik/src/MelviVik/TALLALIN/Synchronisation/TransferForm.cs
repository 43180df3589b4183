/*
 * Runs one transfer job against a remote host on a worker thread while a small minimized window
 * shows status and progress. The constructor builds the UI delegates and two manual-reset events,
 * then hands the events, the optional callbacks, the form itself and the IP address to a
 * FileTransfer object. The public Add and Set methods pass work straight through to that object.
 * Loading the form starts a thread that calls FileTransfer.Run. ThreadFinished reports failure
 * according to p_result and then closes the form. Silent mode suppresses every message box but
 * keeps the logging.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using MelviVik;
using MelviVik.TALLALIN.Synchronisation.Base;
using SingletonLogger.Logger;

using FSM.DotNetSSH;

namespace MelviVik.TALLALIN.Synchronisation
{
	/// <summary>
	/// This Form is used to transfer data to or from an TALLALIN instrument
	/// </summary>
	public class TransferForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lbl_Status;
		private System.Windows.Forms.ProgressBar progressBarSync;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Created anew by each StartThread call and null until the form loads, which StopThread
		/// checks before touching it.
		/// </summary>
		private System.Threading.Thread m_SyncThread;
		private string m_RemoteIP;
		/// <summary>
		/// Defaults to false, so ThreadFinished treats the run as failed unless p_result is set to
		/// true before it is called.
		/// </summary>
		private bool m_result;
		private bool m_silentMode;

		//The event that tells the worker thread when to terminate
		private System.Threading.ManualResetEvent m_EventStopThread;

		//The event that will tell us that the worker thread has terminated
		private System.Threading.ManualResetEvent m_EventThreadStopped;

		//Deligate functions for cross threading
		public DelegateStatusBarText m_DelegateStatusBarText;
		public DelegateThreadFinished m_DelegateThreadFinished;
		public DelegateUpdateProgressBar m_DelegateUpdateProgressBar;
		public DelegateSetupProgressBar m_DelegateSetupProgressBar;

		public DelegateProcessInfo m_DelegateProcessInfo;
		/// <summary>
		/// Not created in the constructor, unlike the delegates above. It stays null until assigned
		/// through p_DelegateUpdateStatus, and ThreadFinished skips it when null.
		/// </summary>
		public DelegateUpdateStatus m_DelegateUpdateStatus;
		FileTransfer m_fileTransfer;

		public TransferForm(string ipAddress, bool HideMode)
			: this(ipAddress, HideMode, null, null, null)
		{
		}

		/// <summary>
		/// The three FileTransferEvent callbacks may be null; the two-argument constructor passes
		/// null for all of them.
		/// </summary>
		public TransferForm(string ipAddress, bool HideMode, FileTransferEvent remoteHostActionStart,  FileTransferEvent remoteHostActionProgress, FileTransferEvent remoteHostActionEnd)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_silentMode = HideMode;
			// Create the delegates
			m_DelegateSetupProgressBar = new DelegateSetupProgressBar(this.SetupProgressBar);
			m_DelegateUpdateProgressBar = new DelegateUpdateProgressBar(this.UpdateProgressBar);
			m_DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
			m_DelegateProcessInfo = new DelegateProcessInfo(this.ProcessInfo);
			m_DelegateStatusBarText = new DelegateStatusBarText(this.StatusBarText);
			// Both events start unsignalled, and StartThread resets them again before each run.
			m_EventStopThread = new System.Threading.ManualResetEvent(false);
			m_EventThreadStopped = new System.Threading.ManualResetEvent(false);
			m_RemoteIP = ipAddress;
			// FileTransfer receives these same event objects, so the form and the worker share the
			// stop request and the stopped signal.
			m_fileTransfer = new FileTransfer(m_EventStopThread, m_EventThreadStopped,
                remoteHostActionStart, remoteHostActionProgress, remoteHostActionEnd, this, m_RemoteIP);

			WindowState = FormWindowState.Minimized;
		}

		public void AddDownloadScpFile(string localfile, string remotefile)
		{
			m_fileTransfer.AddDownloadScpFile(localfile, remotefile);
		}
		public void AddUploadScpFile(string localfile, string remotefile)
		{
			m_fileTransfer.AddUploadScpFile(localfile, remotefile);
		}

		public void AddProcess(string processName)
		{
			m_fileTransfer.AddProcess(processName);
		}
		public void AddProcessScp(string processName)
		{
			m_fileTransfer.AddProcessScp(processName);
		}

		public void AddGARRALIA270StopCommand()
		{
			m_fileTransfer.AddGARRALIA270StopCommand();
		}

		public void AddCopyTask(string localfile, string remotefile)
		{
			m_fileTransfer.AddCopyTask(localfile, remotefile);
		}
		public void AddCopyScpTask(string localfile, string remotefile)
		{
			m_fileTransfer.AddCopyScpTask(localfile, remotefile);
		}

		public void AddCommand(string commandString)
		{
			m_fileTransfer.AddCommand(commandString);
		}

		public bool FileExistsOnLinux(string fileName)
		{
			return m_fileTransfer.FileExistsOnLinux(fileName);
		}
		public void AddCommandScp(string commandString, bool runInBackground, bool suppressLoggingOutput)
		{
			m_fileTransfer.AddCommandScp(commandString, runInBackground, 
                                            suppressLoggingOutput);
		}

		public void AddSystemCommandScp(string commandString, bool runInBackground)
		{
			m_fileTransfer.AddSystemCommandScp( commandString, runInBackground );
		}
		public void SetTimeDate(DateTime datetime)
		{
			m_fileTransfer.SetTimeDate( datetime );
		}

		/// <summary>
		/// Runs synchronously on the caller's thread, not on the worker. A reply code of 0 shows
		/// the device's reply text. Any other code is logged and produces a generic failure message
		/// instead.
		/// </summary>
		public void UploadKey(byte[] key)
		{
			string a_replyText = string.Empty;
			int a_replyCode = 0;
			m_fileTransfer.UploadKey(key, ref a_replyText, ref a_replyCode);
			Log.Instance.LogMsg("Key upgrade reply: " + a_replyText, Log.Level.INF);
			Log.Instance.LogMsg("Key upgrade code: " + a_replyCode, Log.Level.INF);
			if (a_replyCode == 0)
			{
				if (!m_silentMode)
                {
					MessageBox.Show(a_replyText);
                }
			}
			else
			{
				Log.Instance.LogMsg("Key upgrade failed. Key upgrade code unknown!", Log.Level.ERROR);
				if (!m_silentMode)
                {
					MessageBox.Show("Key upgrade failed. Key upgrade code unknown!");
                }
			}
		}

        public void ClearFiles()
        {
            m_fileTransfer.ClearFiles();
        }

		/// <summary>
		/// The function that executes in the worker thread
		/// </summary>
		private void WorkerThreadFunction()
		{
			m_fileTransfer.Run();
		}

		/// <summary>
		/// Stops the thread
		/// </summary>
		private void StopThread()
		{
			// Does nothing if the thread never started or has already ended.
			if ((m_SyncThread != null) && (m_SyncThread.IsAlive))
			{
				//Stop thread
				m_EventStopThread.Set();
				// Waits in 100 ms slices for the stopped event, calling DoEvents between slices so
				// the form keeps handling messages while it waits. The loop exits when the event
				// is set or the thread is no longer alive.
				while (m_SyncThread.IsAlive)
				{
					if (System.Threading.WaitHandle.WaitAll(new System.Threading.ManualResetEvent[] { m_EventThreadStopped }, 100, true))
						break;
					System.Windows.Forms.Application.DoEvents();
				}
			}
		}

		public void ProcessInfo(string s)
		{
			lbl_Status.Text = s;
			Log.Instance.LogMsg(s, Log.Level.INF);
		}

		private void SetupProgressBar(int min, int max, int value)
		{
			progressBarSync.Minimum = min;
			progressBarSync.Maximum = max;
			progressBarSync.Value = value;
		}

		private void UpdateProgressBar(int value)
		{
			progressBarSync.Value = value;
		}

		private void StatusBarText(string s)
		{
			lbl_Status.Text = s;
		}

		public void ThreadFinished()
		{
			// On failure, the current status label text serves as the error message: it is shown,
			// logged, and forwarded to p_DelegateUpdateStatus. The form closes whether or not the
			// run failed.
			if (!p_result)
			{
				if (!m_silentMode)
					MessageBox.Show(lbl_Status.Text);

				Log.Instance.LogMsg(lbl_Status.Text, Log.Level.ERROR);
				if (p_DelegateUpdateStatus != null)
					p_DelegateUpdateStatus(lbl_Status.Text);

			}
			// Close form
			Close();
		}

		private void StartThread()
		{
			// The events are manual-reset, so a stop signal left set by an earlier run would
			// otherwise end the new thread at once.
			m_EventStopThread.Reset();
			m_EventThreadStopped.Reset();
			m_SyncThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.WorkerThreadFunction));
			m_SyncThread.Name = "Synchronisation Thread";
			m_SyncThread.Start();
		}

		private void btnStopThread_Click(object sender, System.EventArgs e)
		{
			StopThread();
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Ctrl+C only changes the label text; it does not set the stop event, and the key
			// still goes on to the base handling.
			if (keyData == (Keys.Control | Keys.C))
			{
				lbl_Status.Text = "Stopping synchronisation thread";
			}
			return base.ProcessDialogKey(keyData);
		}

		public bool p_result
		{
			get { return m_result; }
			set { m_result = value; }
		}

		public DelegateUpdateStatus p_DelegateUpdateStatus
		{
			get { return m_DelegateUpdateStatus; }
			set { m_DelegateUpdateStatus = value; }
		}

		/// <summary>
		/// Loading the form is the only place StartThread is called here, so the worker begins as
		/// soon as the form is shown.
		/// </summary>
		private void OnLoad_TransferForm(object sender, System.EventArgs e)
		{
			StartThread();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransferForm));
			this.label1 = new System.Windows.Forms.Label();
			this.lbl_Status = new System.Windows.Forms.Label();
			this.progressBarSync = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lbl_Status
			// 
			resources.ApplyResources(this.lbl_Status, "lbl_Status");
			this.lbl_Status.Name = "lbl_Status";
			// 
			// progressBarSync
			// 
			resources.ApplyResources(this.progressBarSync, "progressBarSync");
			this.progressBarSync.Name = "progressBarSync";
			// 
			// TransferForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.progressBarSync);
			this.Controls.Add(this.lbl_Status);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TransferForm";
			this.Load += new System.EventHandler(this.OnLoad_TransferForm);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
