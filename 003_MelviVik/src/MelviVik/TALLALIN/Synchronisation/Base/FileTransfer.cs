/*
 * Runs a queued list of maintenance actions against a device at one IP address and reports
 * progress to a TransferForm. Callers queue actions with the Add methods and then call Run, which
 * works through the list in order. SCP and SSH actions open their own session for each action.
 * Process, Copy and Command actions use a raw TCP socket that Run opens before each action and
 * closes after it. The socket methods share the client socket, the data reply buffer and the
 * Messages builder, and each waits for a parsed reply of zero before sending its next message.
 * SetTimeDate and UploadKey open and close their own socket outside Run.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.IO;
using SingletonLogger.Logger;
using FSM.DotNetSSH;

namespace MelviVik.TALLALIN.Synchronisation.Base
{
	internal class FileTransfer
	{
		/// <summary>
		/// TCP port of the device's message protocol, used by OpenConnection.
		/// </summary>
		private const int m_REMOTEPORT = 3491;
		private const string m_SSHUSER = "root";
		/// <summary>
		/// SSH and SCP sessions log in as m_SSHUSER with this password, which is read from
		/// application settings once, when the type is initialised.
		/// </summary>
		private static readonly string m_SSHPASSWORD = Properties.Settings.Default.Device_GARRALIA2xx_SSHPassword;

		// Data stream
		private byte[] data = new byte[1024];

		/// <summary>
		/// Run polls m_EventStop without waiting after each action, and sets m_EventStopped when it
		/// finishes, whether it succeeded or not.
		/// </summary>
		private ManualResetEvent m_EventStop;
		private ManualResetEvent m_EventStopped;
		private TransferForm m_form;
		/// <summary>
		/// Socket shared by OpenConnection, CloseConnection and the protocol methods; it is null
		/// until the first OpenConnection and is replaced on every open.
		/// </summary>
		private Socket client;
		/// <summary>
		/// Builds outgoing protocol messages into a caller's buffer and parses replies; callers
		/// treat any non-zero parse result as a failed exchange.
		/// </summary>
		private Messages m_tm;
		private string m_ipAddress;
		/// <summary>
		/// Ordered queue of TransferInfo actions consumed by Run. Run never empties it, so a second
		/// Run repeats the same actions unless ClearFiles is called first.
		/// </summary>
		ArrayList m_filelist;
		/// <summary>
		/// Optional SCP progress callbacks; ScpTransferFile attaches only the ones that are not
		/// null.
		/// </summary>
		private FileTransferEvent m_remoteHostActionStart;
		private FileTransferEvent m_remoteHostActionProgress;
		private FileTransferEvent m_remoteHostActionEnd;

		#region constructor

		/// <summary>
		/// Only stores its arguments and creates an empty action list; no network activity happens
		/// until Run, FileExistsOnLinux, SetTimeDate or UploadKey.
		/// </summary>
		public FileTransfer(ManualResetEvent eventStop, ManualResetEvent eventStopped,
					FileTransferEvent remoteHostActionStart, FileTransferEvent remoteHostActionProgress,
					FileTransferEvent remoteHostActionEnd, TransferForm form, string ipAddress)
		{
			m_EventStop = eventStop;
			m_remoteHostActionStart = remoteHostActionStart;
			m_remoteHostActionProgress = remoteHostActionProgress;
			m_remoteHostActionEnd = remoteHostActionEnd;
			m_EventStopped = eventStopped;
			m_form = form;
			m_tm = new Messages();
			m_ipAddress = ipAddress;
			m_filelist = new ArrayList();
		}
		#endregion

		#region methods

		/// <summary>
		/// Each Add method only appends a TransferInfo to m_filelist, and nothing runs until Run.
		/// Upload and download items keep both paths, with the local path first.
		/// </summary>
		public void AddUploadScpFile(string localFile, string remoteFile)
		{
			TransferInfo file = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.UploadScp, false);
			m_filelist.Add(file);
		}

		public void AddDownloadScpFile(string localFile, string remoteFile)
		{
			TransferInfo file = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.DownloadScp, false);
			m_filelist.Add(file);
		}

		/// <summary>
		/// Process and command items store their name in the local-path slot with a null remote
		/// path, and Run reads it back from p_localPath. Process items are stopped over the socket
		/// protocol, while ProcessScp items are stopped with killall over SSH.
		/// </summary>
		public void AddProcess(string procesName)
		{
			TransferInfo file = new TransferInfo(procesName, null, 0, TransferInfo.Direction.Process, false);
			m_filelist.Add(file);
		}

		public void AddProcessScp(string procesName)
		{
			TransferInfo file = new TransferInfo(procesName, null, 0, TransferInfo.Direction.ProcessScp, false);
			m_filelist.Add(file);
		}

		/// <summary>
		/// Queues the device stop script as its own direction; Run executes it over SSH like a
		/// CommandScp item, in the foreground.
		/// </summary>
		public void AddGARRALIA270StopCommand()
		{
			TransferInfo file = new TransferInfo("/sbin/garralia270stop", null, 0, TransferInfo.Direction.GARRALIA270Stop, false);
			m_filelist.Add(file);
		}

		public void AddCommand(string commandName)
		{
			TransferInfo file = new TransferInfo(commandName, null, 0, TransferInfo.Direction.Command, false);
			m_filelist.Add(file);
		}

		/// <summary>
		/// runInBackground makes RunSshCommand detach the command with nohup instead of waiting for
		/// it; suppressLoggingOutput keeps the command's output out of the debug log.
		/// </summary>
		public void AddCommandScp(string commandName, bool runInBackground, bool suppressLoggingOutput)
		{
			TransferInfo file = new TransferInfo(commandName, null, 0, TransferInfo.Direction.CommandScp, runInBackground, suppressLoggingOutput);
			m_filelist.Add(file);
		}

		public void AddSystemCommandScp(string commandName, bool runInBackground)
		{
			TransferInfo file = new TransferInfo(commandName, null, 0, TransferInfo.Direction.SystemCommandScp, runInBackground);
			m_filelist.Add(file);
		}

		/// <summary>
		/// Copy uses the socket file-copy exchange in CopyFile, while CopyScp runs cp over SSH. In
		/// both cases the two paths name files on the device, whatever the parameter name says.
		/// </summary>
		public void AddCopyTask(string localFile, string remoteFile)
		{
			TransferInfo file = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.Copy, false);
			m_filelist.Add(file);
		}

		public void AddCopyScpTask(string localFile, string remoteFile)
		{
			TransferInfo file = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.CopyScp, false);
			m_filelist.Add(file);
		}

		/// <summary>
		/// Asks the device over SSH whether a file exists.
		/// </summary>
		public bool FileExistsOnLinux(string fileName)
		{
			string stdout = string.Empty;
			string stderr = string.Empty;
			SshExec ssh = new SshExec(m_ipAddress, m_SSHUSER, m_SSHPASSWORD);
			try
			{
				ssh.Connect();
				// test -f exits with 0 only for an existing regular file, so a directory or a
				// missing path gives false; an error from Connect is thrown rather than turned
				// into false.
				return ssh.RunCommand("test -f " + fileName, ref stdout, ref stderr) == 0;
			}
			finally
			{
				ssh.Close();
			}
		}

		public void ClearFiles()
		{
			m_filelist.Clear();
		}

		/// <summary>
		/// Processes every queued action in order and reports a failure through m_form.p_result =
		/// false instead of throwing. Each action gets up to three tries. An error whose message
		/// starts with OpenConnection's connect-failure text ends the retries at once. A third
		/// failure aborts the whole run and skips the remaining actions. At the end, whatever the
		/// outcome, the form's thread-finished delegate is invoked and m_EventStopped is set.
		/// </summary>
		public void Run()
		{
			// The run starts out successful; any later failure, or a false result seen after an
			// action, stops it.
			m_form.p_result = true;
			try
			{
				Log.Instance.LogMsg(string.Format("{0} actions in this Run() session.", m_filelist.Count), Log.Level.DEBUG);
				foreach (TransferInfo item in m_filelist)
				{
                    // attempt starts at maxTry - 1, so the outer loop runs exactly once per item
                    // (99999 < 100000, then attempt becomes 100000). teller is therefore always 1
                    // in the log, and retries come only from the inner loop of up to three tries.
                    int maxTry = 100000;
					int attempt = maxTry - 1;
					int teller = 0;
					while (attempt < maxTry)
					{
						teller = teller + 1;
						bool attempt_done = false;
						int tries = 0;
						while (!attempt_done && tries < 3)
						{
							tries = tries + 1;
							try
							{
								Log.Instance.LogMsg(string.Format("Transfer test #{0} of file {1}.", teller, item.p_remotePath), Log.Level.DEBUG);
								Log.Instance.LogMsg(string.Format("Transfer attempt #{0} of file {1}.", tries, item.p_remotePath), Log.Level.DEBUG);
								// Only the socket-protocol directions need the TCP connection; the
								// SCP and SSH directions open their own sessions inside the
								// methods they call.
								if (item.p_direction == TransferInfo.Direction.Process || item.p_direction == TransferInfo.Direction.Copy
									|| item.p_direction == TransferInfo.Direction.Command)
								{
									OpenConnection(m_ipAddress);
								}
								
								// A direction not listed here does nothing and counts as a
								// completed attempt.
								switch (item.p_direction)
								{
									case TransferInfo.Direction.DownloadScp:
									{
										ReportProcessInfo(string.Format("downloading remote file {0} to locale file {1}", item.p_remotePath, item.p_localPath));
										ScpTransferFile(item.p_localPath, item.p_remotePath, false);
										break;
									}
									case TransferInfo.Direction.UploadScp:
									{
										ReportProcessInfo(string.Format("uploading local file {0} to remote file {1}", item.p_localPath, item.p_remotePath));
										ScpTransferFile(item.p_localPath, item.p_remotePath, true);
										break;
									}
									case TransferInfo.Direction.ProcessScp:
									{
										ReportProcessInfo(string.Format("stopping proces {0}", item.p_localPath));
										RunSshCommand("killall " + item.p_localPath, false, false);
										break;
									}
									case TransferInfo.Direction.GARRALIA270Stop:
									case TransferInfo.Direction.CommandScp:
									case TransferInfo.Direction.SystemCommandScp:
									{
										ReportProcessInfo(string.Format("running command {0}", item.p_localPath));
										RunSshCommand(item.p_localPath, item.p_runInBackground, item.p_suppressLoggingOutput);
										break;
									}
									case TransferInfo.Direction.CopyScp:
									{
										ReportProcessInfo(string.Format("copy file {0} to {1}", item.p_localPath, item.p_remotePath));
										RunSshCommand("cp " + item.p_localPath + " " + item.p_remotePath, false, false);
										break;
									}
									case TransferInfo.Direction.Process:
									{
										ReportProcessInfo(string.Format("stopping proces {0}", item.p_localPath));
										StopProcess(item.p_localPath);
										break;
									}
									case TransferInfo.Direction.Copy:
									{
										ReportProcessInfo(string.Format("copy file {0} to {1}", item.p_localPath, item.p_remotePath));
										CopyFile(item.p_localPath, item.p_remotePath);
										break;
									}
									case TransferInfo.Direction.Command:
									{
										ReportProcessInfo(string.Format("running command {0}", item.p_localPath));
										RunCommand(item.p_localPath);
										break;
									}
								}
								// The socket is closed after every action, so each socket action
								// gets a fresh connection.
								CloseConnection();
								// WaitOne with a zero timeout tests the stop event without
								// blocking. A set event only produces a message here; the run ends
								// only when m_form.p_result is false.
								if (m_EventStop.WaitOne(0, true))
								{
									ReportProcessInfo("User request to cancel transfer.");
								}
								if (m_form.p_result == false)
								{
									// This break leaves only the inner retry loop; the p_result
									// check after the outer loop then leaves the foreach.
									break;
								}
								attempt_done = true;
								}
							catch (Exception ex)
							{
								ReportProcessInfo("Socket error");
								Log.Instance.LogMsg(string.Format("File Transfer attempt #{0} error: ", tries) + ex.Message, Log.Level.ERROR);
								// A failed connect is not retried: tries is forced to 3 so the
								// error is rethrown at once. For example, a connect failure on try
								// 1 becomes try 3 and is rethrown, while any other error on try 1
								// or 2 loops for another try.
								if (ex.Message.StartsWith("Could not connect to TALLALIN"))
								{
									tries = 3;
								}
								if (tries == 3)
								{
									// Rethrowing as a plain Exception keeps only the message; the
									// outer catch turns it into a failed result.
									throw new Exception(ex.Message);
								}
							}
						}
						attempt = attempt + 1;
					}
					if (m_form.p_result == false)
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure ends here. It is shown on the form, logged and reported through
				// p_result, not thrown to the caller.
				ReportProcessInfo(ex.Message);
				m_form.p_result = false;
				Log.Instance.LogMsg("File Transfer error: " + ex.Message, Log.Level.ERROR);
			}
			finally
			{
				try
				{
					// Closes a socket that was left open by an action that threw.
					CloseConnection();
				}
				catch (Exception ex)
				{
					// Only a failure of CloseConnection escapes Run. The result is set to false
					// and the stopped event is set before the rethrow, and the inner finally still
					// notifies the form.
					ReportProcessInfo(ex.Message);
					m_EventStopped.Set();
					m_form.p_result = false;
					throw new Exception(ex.Message);
				}
				finally
				{
					// The form is told the work is done before m_EventStopped is set, on success
					// and on failure alike.
					m_form.Invoke(m_form.m_DelegateThreadFinished, null);
					m_EventStopped.Set();
				}
			}
		}

		/// <summary>
		/// Replaces the shared socket with a new IPv4 TCP connection to the device port. A failed
		/// connect closes the new socket and throws an Exception whose message starts with the text
		/// Run uses to stop retrying. An address that IPAddress.Parse cannot read throws a
		/// FormatException, which is not wrapped.
		/// </summary>
		private void OpenConnection(string ipAddress)
		{
			CloseConnection(); // a retry after a failed action finds its socket still open
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Log.Instance.LogMsg("Connecting..", Log.Level.DEBUG);
			// Connect to the remote host
			try
			{
				IPEndPoint ipepServer = new IPEndPoint(IPAddress.Parse(ipAddress), m_REMOTEPORT);
				client.Connect(ipepServer);
				Log.Instance.LogMsg("Connected to TALLALIN.", Log.Level.DEBUG);
			}
			catch (SocketException SockEx)
			{
				client.Close();
				throw new Exception("Could not connect to TALLALIN:\r\n" + SockEx.Message);
			}
		}

		/// <summary>
		/// Shuts down the shared socket if it is connected and then closes it; with no socket yet
		/// it returns at once. Disconnect errors are only logged at DEBUG level so the close still
		/// goes ahead. Only a SocketException from the outer steps is rethrown, wrapped in a plain
		/// Exception.
		/// </summary>
		private void CloseConnection()
		{
			if (client == null)
			{
				return;
			}
			try
			{
				if (client.Connected)
				{
					Log.Instance.LogMsg(string.Format("Client still connected, disconnecting."), Log.Level.DEBUG);
					try
					{
						// Disconnect(false) marks the socket as not reusable; it is closed
						// straight afterwards in any case.
						client.Disconnect(false);
					}
					catch (SocketException SockEx)
					{
						Log.Instance.LogMsg(string.Format("Failed to Disconnect." + SockEx.Message), Log.Level.DEBUG);
						Log.Instance.LogMsg(string.Format("Failed to Disconnect. Error code = " + SockEx.ErrorCode), Log.Level.DEBUG);
						Log.Instance.LogMsg(string.Format("Failed to Disconnect. Native error code = " + SockEx.NativeErrorCode), Log.Level.DEBUG);
						Log.Instance.LogMsg(string.Format("Failed to Disconnect. Socket error code = " + SockEx.SocketErrorCode), Log.Level.DEBUG);
					}
					catch (Exception ex)
					{
						Log.Instance.LogMsg(string.Format("Failed to Disconnect." + ex.Message), Log.Level.DEBUG);
						client.Close();
					}
				}
				Log.Instance.LogMsg(string.Format("Closing connection."), Log.Level.DEBUG);
				client.Close();
			}
			catch (SocketException SockEx)
			{
				Log.Instance.LogMsg("Could not close connection:\r\n" + SockEx.Message, Log.Level.ERROR);
				throw new Exception("Could not close connection:\r\n" + SockEx.Message);
			}
		}

		/// <summary>
		/// Sends a local file to the device over an already open connection. The upload request,
		/// the remote name and the size are each acknowledged before the contents are sent in
		/// blocks of 1024 bytes. Failures are shown on the form and rethrown as plain Exceptions.
		/// </summary>
		private void UploadFile(string localFile, string remoteFile)
		{
			// The 100 ms receive timeout makes a missing acknowledgement surface as a
			// SocketException from Receive instead of a hang.
			byte[] temp = new byte[100];
			// Receive timeout
			client.ReceiveTimeout = 100;
			int replylength;
			string st;

			// Open the local file we want to upload
			Stream reader;
			try
			{
				// The file is opened here only to show it can be opened before anything is sent;
				// it is closed and then reopened for the transfer.
				reader = System.IO.File.Open(localFile, FileMode.Open);
			}
			catch (FileLoadException filex)
			{
				throw new Exception("File load exception: " + filex.Message);
			}
			catch (FileNotFoundException filex)
			{
				throw new Exception("File not found error: " + filex.Message);
			}
			reader.Close();

			try
			{
				// Send the FileUploadMessage
				ReportProcessInfo("Sending request to upload " + localFile);
				// temp is a 100-byte scratch buffer passed by ref so the builder can fill it;
				// replylength receives the number of its bytes to send.
				m_tm.CreateFileUploadMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive the FileUploadReplyMessage
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException ex)
				{
					st = "No file upload ack message received ";
					ReportProcessInfo(st);
					throw new Exception(st + ex.Message);
				}
				if (m_tm.HandleFileUploadAckMessage(data, replylength) != 0)
				{
					st = "No file upload ack message ";
					ReportProcessInfo(st);
					throw new Exception(st);
				}

				// Send the FileNameMessage
				m_tm.CreateFileNameAckMessage(remoteFile, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive the FileNameReplyMessage
				replylength = client.Receive(data);
				// A Receive result of 0 means the device closed the connection.
				if (replylength < 1)
				{
					st = "socket error/closed when waiting for FileNameAckMessage ";
					ReportProcessInfo(st);
					throw new Exception(st);
				}
				if (m_tm.HandleFileNameAckMessage(data, replylength) != 0)
				{
					st = "No file name ack message ";
					ReportProcessInfo(st);
					throw new Exception(st);
				}

				// Send the FileSizeMessage
				long file_length;
				// file_length comes from the size-message builder and bounds the send loop below.
				m_tm.CreateFileSizeMessage(localFile, ref temp, out replylength, out file_length);
				client.Send(temp, replylength, 0);

				// Receive the FileSizeReplyMessage
				replylength = client.Receive(data);
				if (m_tm.HandleFileSizeAckMessage(data, replylength) != 0)
				{
					st = "No file size ack message";
					ReportProcessInfo(st);
					throw new Exception(st);
				}

				st = "sending file..";
				ReportProcessInfo(st);

				// Send the file
				int pos = 0;
				int len;
				byte[] filedata = new byte[1024];
				string curProgress;
				string lastProgress = null;
				// The progress bar range is in bytes, from 0 to the announced file length.
				m_form.Invoke(m_form.m_DelegateSetupProgressBar, 0, (int)file_length, 0);
				try
				{
					reader = System.IO.File.Open(localFile, FileMode.Open);
					// Sends until the announced length has gone out, reading up to 1024 bytes from
					// the file on each pass.
					while (pos < file_length)
					{
						len = reader.Read(filedata, 0, filedata.Length);
						client.Send(filedata, len, 0);

						pos += len;
						// The percentage is truncated. For a 3000-byte file, 1024 bytes sent gives
						// 34 (34.13), 2048 gives 68 and the last 952 bytes give 100. The form is
						// updated only when that whole-number text changes, not for every block.
						int percen = (int)((double)pos / (double)file_length * 100d);
						curProgress = percen.ToString() + "% uploaded";
						if (curProgress != lastProgress)
						{
							m_form.Invoke(m_form.m_DelegateProcessInfo, curProgress);
							m_form.Invoke(m_form.m_DelegateUpdateProgressBar, pos);
						}
						lastProgress = curProgress;
					}
				}
				catch (Exception e)
				{
					st = "A Exception occured in transfer" + e.Message;
					ReportProcessInfo(st);
					throw new Exception(st);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
				st = "File synchronisation completed.";
				ReportProcessInfo(st);
			}
			catch (SocketException se)
			{
				throw new Exception(se.Message);
			}
		}

		/// <summary>
		/// Downloads the specified remote file from the TALLALIN to the local file.
		/// </summary>
		/// <param name="localFile">The local file name where the file should be downloaded to.</param>
		/// <param name="remoteFile">The relative file name on the TALLALIN file system.</param>
		/// <exception cref="IOException"/>
		/// <exception cref="FileLoadException"/>
		/// <exception cref="FileNotFoundException"/>
		/// <exception cref="DirectoryNotFoundException"/>
		/// <exception cref="SecurityException"/>
		/// <exception cref="ArgumentException"/>
		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="PathTooLongException"/>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="SocketException"/>
		private void DownloadFile(string localFile, string remoteFile)
		{
			// Needs an open connection, and replies may take up to 500 ms. Any existing local file
			// is deleted and recreated empty before the device is asked, so a failed download
			// leaves an empty or partial file behind.
			byte[] temp = new byte[100];
			// Receive timeout
			client.ReceiveTimeout = 500;
			int replylength;
			string st;

			// Create the local file
			Stream writer = null;

			try
			{
				// create the file
				if (System.IO.File.Exists(localFile))
				{
					// remove the file.
					System.IO.File.Delete(localFile);
				}
				writer = System.IO.File.Create(localFile);
			}
			catch (Exception e)
			{
				if (writer != null)
					writer.Close();
				st= "A Exception occured trying to create file " + localFile + "\r\n" + e.Message;
				ReportProcessInfo(st);
				throw new Exception(st);
			}


			try
			{
				// Send FileDownloadMessage
				ReportProcessInfo("Sending request to download " + localFile);
				// The device answers the request, then the file name, then the size request, each
				// before the next step; only the DownloadStartTransferMessage makes it send the
				// contents.
				m_tm.CreateDownloadFileMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive FileDownloadAckMessage
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					st = "No file download ack message received. " + e.Message;
					ReportProcessInfo(localFile + st);
					throw new Exception(localFile + st);
				}
				if (m_tm.HandleDownloadFileAckMessage(data, replylength) != 0)
				{
					st = "No file download ack message";
					ReportProcessInfo(localFile + st);
					throw new Exception(localFile + st);
				}

				// Send DownloadFileNameMessage
				m_tm.CreateDownloadFileNameMessage(remoteFile, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive DownloadFileNameReplyMessage
				replylength = client.Receive(data);
				if (replylength < 1)
				{
					st = "socket error/closed\r\n";
					throw new Exception(localFile + st);
				}
				if (m_tm.HandleDownloadFileNameReplyMessage(data, replylength) != 0)
				{
					st = "No file name ack message";
					ReportProcessInfo(localFile + st);
					throw new Exception(localFile + st);
				}

				int filesize = 0;

				// Send DownloadFileSizeRequestMessage
				m_tm.CreateDownloadFileSizeRequestMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive DownloadFileSizeReplyMessage
				replylength = client.Receive(data);
				if (replylength < 1)
				{
					st = "socket error/closed\r\n";
					throw new Exception(localFile + st);
				}
				// The size reply supplies filesize, which sets the progress range and the number
				// of bytes the receive loop expects.
				if (m_tm.HandleDownloadFileSizeReplyMessage(data, replylength, out filesize) != 0)
				{
					st = "No file size ack message";
					ReportProcessInfo(localFile + st);
					throw new Exception(localFile + st);
				}

				//Receive the file
				int pos = 0;
				byte[] datafile = new byte[1024];
				string curProgress;
				string lastProgress = null;
				m_form.Invoke(m_form.m_DelegateSetupProgressBar, 0, filesize, 0);

				// Send the DownloadStartTransferMessage
				m_tm.CreateDownloadStartTransferMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				try
				{
					// Reads until at least filesize bytes have arrived and writes each block as it
					// comes; a Receive of 0 means the device closed early. For example, a
					// 1500-byte file may arrive as 1024 and then 476 bytes, ending with pos at
					// 1500.
					while (pos < filesize)
					{
						replylength = client.Receive(datafile);
						if (replylength < 1)
						{
							st = "socket error/closed\r\n";
							throw new Exception(localFile + st);
						}
						writer.Write(datafile, 0, replylength);

						pos += replylength;

						int percen = (int)((double)pos / (double)filesize * 100d);
						curProgress = percen.ToString() + "% downloaded";
						if (curProgress != lastProgress)
						{
							m_form.Invoke(m_form.m_DelegateProcessInfo, curProgress);
							m_form.Invoke(m_form.m_DelegateUpdateProgressBar, pos);
						}
						lastProgress = curProgress;
					}
					// The loop stops once pos >= filesize, so this check fires only when more
					// bytes arrived than announced. For example, a single 1024-byte read against a
					// filesize of 1000 leaves pos at 1024.
					if (pos != filesize)
					{
						throw new Exception(string.Format("Did not receive correct number of bytes (received {0}, expected {1}", pos, filesize));
					}
				}
				catch (Exception e)
				{
					// Every error in the loop, including the byte-count check, is rewrapped with
					// its full ToString text, so the outer SocketException handler never sees
					// these errors.
					st = "A Exception occured in transfer" + e.ToString() + "\r\n";
					ReportProcessInfo(localFile +  st);
					throw new Exception(localFile +  st);
				}
				finally
				{
					if (writer != null)
						writer.Close();
				}
				st = "received file successfully.";
				ReportProcessInfo(st);
			}
			catch (SocketException se)
			{
				Log.Instance.LogMsg("socket exception: " + se.Message, Log.Level.ERROR);
				throw new Exception("socket exception: " + se.Message);
			}
			finally
			{
				if(writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// Stops a proces on the GARRALIA
		/// </summary>
		/// <exception cref="SocketException"/>
		public void StopProcess(string processname)
		{
			// Over an open connection, first requests the process status; a non-zero parse of that
			// reply is taken to mean the process is not running, and the action fails. Only after
			// that is the stop message for processname sent, and its acknowledgement is required.
			byte[] temp = new byte[100];
			// Receive timeout
			client.ReceiveTimeout = 100;

			try
			{
				// Send is process running request message
				ReportProcessInfo("Sending request to process status.");
				int replylength;
				m_tm.CreateProcessRequestMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive is process running request message ack
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					string st = "No process status request ack message received. " + e.Message;
					ReportProcessInfo(st);
					throw new Exception(st);
				}
				string status;
				if (m_tm.HandleProcessRequestAckMessage(data, replylength) != 0)
				{
					status = "No process status request ack message, process does not run.";
					ReportProcessInfo(status);
					throw new Exception(status);
				}

				// Send stop proces message
				ReportProcessInfo("Sending request to stop process.");
				m_tm.CreateProcessStopMessage(processname, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive stop process reply messsage
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No process request ack message received. " + e.Message;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				if (m_tm.HandleProcessStopAckMessage(data, replylength) != 0)
				{
					status = "No process stop request ack message, process not stopped.";
					ReportProcessInfo(status);
					throw new Exception(status);
				}
			}
			catch (SocketException se)
			{
				Log.Instance.LogMsg("socket exception: " + se.Message, Log.Level.ERROR);
				throw new Exception("socket exception: " + se.Message);
			}
		}

		/// <summary>
		/// Copy a file on the GARRALIA remote file system.
		/// </summary>
		/// <exception cref="SocketException"/>
		public void CopyFile(string sourceFile, string targetFile)
		{
			// Over an open connection, asks the device to copy sourceFile to targetFile on its own
			// file system. The copy request, the source name and the target name are each
			// acknowledged under the 100 ms timeout before the start command is sent.
			byte[] temp = new byte[100];
			// Receive timeout
			client.ReceiveTimeout = 100;

			try
			{
				// Send is copy file
				int replylength;
				m_tm.CreateFileCopyMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive is copy file ack
				int ret;
				string status;
				try
				{
					ret = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No file copy ack message received: " + e.Message;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				if (m_tm.HandleFileCopyAckMessage(data, ret) != 0)
				{
					status = "No file copy ack message";
					ReportProcessInfo(status);
					throw new Exception(status);
				}

				// Send name of source file
				m_tm.CreateSourceFileMessage(sourceFile, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive ack of source name
				try
				{
					ret = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No file copy ack message received: " + e.Message;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				if (m_tm.HandleSourceFileAckMessage(data, ret) != 0)
				{
					status = "No file copy ack message ";
					ReportProcessInfo(status);
					throw new Exception(status);
				}

				// Send name of target file
				m_tm.CreateTargetFileMessage(targetFile, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Received ack of target name
				try
				{
					ret = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No file copy ack message received: " + e.Message;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				if (m_tm.HandleTargetFileAckMessage(data, ret) != 0)
				{
					status = "No file copy ack message";
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				status = "Waiting for file copy acknowledgement";
				ReportProcessInfo(status);
				// The copy happens before the last acknowledgement arrives, so the timeout is
				// raised to 5 s for it and lowered to 1 s afterwards; each socket method sets its
				// own timeout before use.
				client.ReceiveTimeout = 5000;

				// send command to start copy
				m_tm.CreateCopyCmdMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// receive ack of command to start copy
				try
				{
					ret = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No file copy cmd ack message received: " + e.Message;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				// ret is reused to hold the handler's code so that code can appear in the error
				// text.
				if ((ret = m_tm.HandleCopyCmdAckMessage(data, ret)) != 0)
				{
					status = "Copy cmd ack message error " + ret;
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				ReportProcessInfo("File copied.");
				client.ReceiveTimeout = 1000;
			}
			catch (SocketException se)
			{
				ReportProcessInfo(se.Message);
				throw new Exception(se.Message);
			}
		}

		/// <summary>
		/// Runs a command on the TALLALIN.
		/// </summary>
		/// <param name="command"></param>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="SocketException"/>
		public void RunCommand(string command)
		{
			// Over an open connection, sends a run-command request and then the command text, and
			// requires an acknowledgement for each. A missing second acknowledgement is also
			// written to the form's status bar, and success is logged only after both
			// acknowledgements.
			byte[] temp = new byte[100];
			// Receive timeout
			client.ReceiveTimeout = 100;

			try
			{
				// Send run command request message
				int replylength;
				m_tm.CreateRunCmdRequestMessage(ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive run command request message ack
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException)
				{
					string status = "No run command request ack message received";
					ReportProcessInfo(status);
					throw new Exception(status);
				}
				string report;
				if (m_tm.HandleRunCmdRequestAckMessage(data, replylength) != 0)
				{
					report = "Bad run command request ack message";
					ReportProcessInfo(report);
					throw new Exception(report);
				}

				// Send the command to run
				m_tm.CreateRunCmdMessage(command, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException)
				{
					report = "No run command ack message received";
					m_form.Invoke(m_form.m_DelegateStatusBarText, report);
					ReportProcessInfo(report);
					throw new Exception(report);
				}

				if (m_tm.HandleRunCmdAckMessage(data, replylength) != 0)
				{
					report = "No run command stop ack message";
					ReportProcessInfo(report);
					throw new Exception(report);
				}
				Log.Instance.LogMsg(string.Format("Running command '{0}' on remote target.", command), Log.Level.DEBUG);
			}
			catch (SocketException se)
			{
				ReportProcessInfo(se.Message);
				throw new Exception(se.Message);
			}
		}

		/// <summary>
		/// Sets the time and date on the TALLALIN.
		/// </summary>
		/// <param name="time"></param>
		public void SetTimeDate(DateTime time)
		{
			// Opens its own connection, sends the time, and always closes the connection in the
			// finally block. A reply that does not arrive within 100 ms is logged as a warning and
			// treated as success, but a reply that fails to parse raises an error. A
			// SocketException while sending becomes a generic could-not-connect Exception.
			byte[] temp = new byte[100];
			try
			{
				Log.Instance.LogMsg("SetTimeDate: opening connection to " + m_ipAddress, Log.Level.DEBUG);
				OpenConnection(m_ipAddress);
				// Receive timeout
				client.ReceiveTimeout = 100;

				// Send set time message
				Log.Instance.LogMsg("Sending request to update time.", Log.Level.DEBUG);
				int replylength;
				m_tm.CreateSetTimeDateMessage(time, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive set time message ack
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					Log.Instance.LogMsg("Allowed exception if device doesn't support this command yet: No time message reply received" + e.Message, Log.Level.WARNING);
					// Returning here still runs the finally block, so the connection is closed.
					return;
				}
				string status;
				if (m_tm.HandleTimeAckMessage(data, replylength) != 0)
				{
					status = "No acknowledge from time set message, clock not set";
					Log.Instance.LogMsg(status, Log.Level.ERROR);
					throw new Exception(status);
				}
				Log.Instance.LogMsg("Got time set ack message.", Log.Level.DEBUG);
			}
			catch (SocketException se)
			{
				Log.Instance.LogMsg("Socket exception: " + se.Message, Log.Level.ERROR);
				throw new Exception("Could not connect to device.");
			}
			finally
			{
				Log.Instance.LogMsg("SetTimeDate: closing connection.", Log.Level.DEBUG);
				CloseConnection();
			}
		}

		/// <summary>
		/// Uploads the key to the TALLALIN and receives the correct reply code from the device.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="replyMsg"></param>
		/// <param name="replyCode"></param>
		/// <exception cref="SocketException">If host connot connect with the TALLALIN through the van or ethernet network.</exception>
		public void UploadKey(byte[] key, ref string replyMsg, ref int replyCode)
		{
			// Sends the key length and then the key itself over a connection that this method
			// opens and closes. HandleKeyReplyMessage fills replyMsg and replyCode from the
			// device's final reply.
			byte[] temp = new byte[100];
			
			// This call is outside the try, so a failed connect throws straight out;
			// OpenConnection has already closed the new socket in that case.
			OpenConnection(m_ipAddress);
			
			// Receive timeout
			client.ReceiveTimeout = 100;

			try
			{
				// Send key size message
				Log.Instance.LogMsg("Sending key to device", Log.Level.DEBUG);
				int replylength;
				m_tm.CreateKeySizeUploadMessage(key.Length, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive key size reply message
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					string stat = "No key size reply message received ";
					Log.Instance.LogMsg(stat, Log.Level.ERROR);
					throw new Exception(stat + e.Message);
				}
				string status;
				if (m_tm.HandleKeySizeUploadReply(data, replylength) != 0)
				{
					status = "No correct key size reply message ";
					Log.Instance.LogMsg(status, Log.Level.ERROR);
					throw new Exception(status);
				}
				status = "Key reply size message successful.";
				Log.Instance.LogMsg(status, Log.Level.DEBUG);

				Log.Instance.LogMsg("Sending key to device", Log.Level.DEBUG);

				// Send key message
				m_tm.CreateKeyUploadMessage(key, ref temp, out replylength);
				client.Send(temp, replylength, 0);

				// Receive key reply message
				try
				{
					replylength = client.Receive(data);
				}
				catch (SocketException e)
				{
					status = "No key reply message received ";
					Log.Instance.LogMsg(status, Log.Level.ERROR);
					throw new Exception(status + e.Message);
				}
				if (m_tm.HandleKeyReplyMessage(ref replyMsg, ref replyCode, data, replylength) != 0)
				{
					status = "No correct key reply message ";
					Log.Instance.LogMsg(status, Log.Level.ERROR);
					throw new Exception(status);
				}
				status = "Key reply message successful.";
				Log.Instance.LogMsg(status, Log.Level.DEBUG);
			}
			catch (SocketException se)
			{
				throw new Exception(se.Message);
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// Copies a file to (upload) or from the device by SCP, reporting through the transfer callbacks.
		/// </summary>
		private void ScpTransferFile(string localFile, string remoteFile, bool upload)
		{
			// Creates a new SCP session for each call and attaches the optional callbacks before
			// Connect, so they cover the whole transfer. Get takes the remote path first and Put
			// takes the local path first. The session is closed even on failure, and the success
			// message is shown only when no exception occurred.
			Scp scp = new Scp(m_ipAddress, m_SSHUSER, m_SSHPASSWORD);
			if (m_remoteHostActionStart != null)
				scp.OnTransferStart += m_remoteHostActionStart;
			if (m_remoteHostActionProgress != null)
				scp.OnTransferProgress += m_remoteHostActionProgress;
			if (m_remoteHostActionEnd != null)
				scp.OnTransferEnd += m_remoteHostActionEnd;
			try
			{
				scp.Connect();
				if (upload)
					scp.Put(localFile, remoteFile);
				else
					scp.Get(remoteFile, localFile);
			}
			finally
			{
				scp.Close();
			}
			ReportProcessInfo(upload ? "File synchronisation completed." : "received file successfully.");
		}

		/// <summary>
		/// Runs a command on the device over SSH; a command in the background is not waited for.
		/// </summary>
		private void RunSshCommand(string command, bool runInBackground, bool suppressLoggingOutput)
		{
			string stdout = string.Empty;
			string stderr = string.Empty;
			// Opens one SSH session per command. In the background form the command is detached
			// with nohup and all three standard streams are redirected, so the shell returns at
			// once and the exit code reflects only the launch. A non-zero exit code throws with
			// stderr in the message, and Run then retries the item because that text does not
			// start with the connect-failure prefix.
			SshExec ssh = new SshExec(m_ipAddress, m_SSHUSER, m_SSHPASSWORD);
			try
			{
				ssh.Connect();
				int exitCode = ssh.RunCommand(runInBackground ? "nohup " + command + " > /dev/null 2>&1 < /dev/null &" : command, ref stdout, ref stderr);
				// With suppressLoggingOutput the output is not logged even on failure, though
				// stderr still goes into the thrown message.
				if (!suppressLoggingOutput)
				{
					Log.Instance.LogMsg(string.Format("'{0}' returned {1}: {2}{3}", command, exitCode, stdout, stderr), Log.Level.DEBUG);
				}
				if (exitCode != 0)
				{
					throw new Exception(string.Format("Command '{0}' failed ({1}): {2}", command, exitCode, stderr));
				}
			}
			finally
			{
				ssh.Close();
			}
		}

		/// <summary>
		/// Every progress line reaches the form through its process-info delegate, called via
		/// Invoke.
		/// </summary>
		private void ReportProcessInfo(string s)
		{
			m_form.Invoke(m_form.m_DelegateProcessInfo, s);
		}
		#endregion

	}
}
