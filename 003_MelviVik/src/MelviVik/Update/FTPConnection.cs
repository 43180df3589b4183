/*
 * Downloads one remote file over FTP into a local file and reports percent progress through two
 * delegates supplied by the caller. The caller first calls the public SetupFTPParameters, which
 * stores host and credentials and configures the client. It then calls DownloadFile, which
 * connects, changes directory, reads the remote size, pulls the whole file into memory and copies
 * it to disk in chunks. Abort can be called from a UI event during that copy, and p_Success,
 * p_Abort and p_Filesize report the outcome of the last call. DownloadProgressChangedArgs is a
 * small carrier of downloaded and total byte counts.
 */
using System;
using System.Text;
using System.IO;
using Starksoft.Net.Ftp;
using Starksoft.Net.Proxy;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using SingletonLogger.Logger;
using MelviVik.SystemConfig;
using MelviVik.Base_Classes;

namespace MelviVik.TALLALIN
{
    class FtpConnection
    {
        /// <summary>
        /// Receives a percentage after each chunk is copied to disk.
        /// </summary>
        public DelegateUpdateProgressBar m_DelegateUpdateProgressBar;
        /// <summary>
        /// Called once at the start of DownloadFile with (0, 100, 0), so the receiving bar counts
        /// in percent.
        /// </summary>
        public DelegateSetupProgressBar m_DelegateSetupProgressBar;        

        ResourceManager _ResManager = new ResourceManager("UltraWave_Suite.UASUpdate.UpdateStrings", Assembly.GetExecutingAssembly());
        
        private FtpClient ftp;
        private bool chkRestart;
        
        /// <summary>
        /// Chunk size in bytes for copying the buffered download to disk. For example, a
        /// 100,000-byte file is written in four passes: three full chunks and one of 1,696 bytes.
        /// </summary>
        private const int BUFFERSIZE = 32768;
        
        /// <summary>
        /// Set by Abort and checked by the copy loop between chunks. DownloadFile resets it to
        /// false just before the loop.
        /// </summary>
        private bool m_Aborted;
        /// <summary>
        /// True only after a DownloadFile call whose written length equals the remote size. It is
        /// reset to false at the start of each call.
        /// </summary>
        private bool m_Success;
        
        private string m_server;
        private string m_username;
        private string m_passwd;
        private string m_remoteFile;
        private string m_localFile;
        /// <summary>
        /// Remote size read by the last DownloadFile call. The form also reads it to turn
        /// percentages back into byte counts.
        /// </summary>
        private long m_Filesize;

        /// <summary>
        /// The client is created but left unconfigured, so SetupFTPParameters must run before
        /// DownloadFile to set host, port and transfer settings.
        /// </summary>
        public FtpConnection(DelegateUpdateProgressBar upb, DelegateSetupProgressBar spb)
		{
            ftp = new FtpClient();
            m_DelegateUpdateProgressBar = upb;
            m_DelegateSetupProgressBar = spb;
        }
        
        private void SetupFTPParameters()
        {
            m_username = "FTP_USERNAME";
            m_passwd = "FTP_PASSWORD";
            m_server = "ftp.updates.example";

            setProperties();
        }

        /// <summary>
        /// Stores the connection values and pushes them into the client through setProperties.
        /// </summary>
        public void SetupFTPParameters(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_passwd = password;

            setProperties();
        }

        public void DownloadFile(string path, string localfile, string remotefile)
        {
            long total = 0;
            FileStream fsLocal = null;
            Stream stream = null;
            
            m_Success = false;

            m_remoteFile = remotefile;
            m_localFile = localfile;

            //initialize progbar
            m_DelegateSetupProgressBar(0, 100, 0);

            Log.Instance.LogMsg("Connecting to " + ftp.Host, Log.Level.Information);
            try
            {
                ftp.Open(m_username, m_passwd);
                try
                {
                    // The directory is built as /path/, so a path of updates becomes /updates/. A
                    // failure is rethrown with a localized prefix.
                    ftp.ChangeDirectory("/" + path + "/");
                }
                catch (Exception e)
                {
                    throw new Exception(_ResManager.GetString("String1", BLShared.CurrentUICulture) + e.Message); //Could not change to requested directory...
                }
                Log.Instance.LogMsg("Changed directory.", Log.Level.Information);

                // get the size of the remote file
                try
                {
                    // The size is kept in m_Filesize for callers and in total, which drives the
                    // progress percentage and the completeness check.
                    m_Filesize = total = ftp.GetFileSize(m_remoteFile);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                Log.Instance.LogMsg("Got remote filesize.", Log.Level.Information);

                // open the local file
                if (chkRestart)
                {
                    fsLocal = new FileStream(m_localFile, FileMode.Append, FileAccess.Write);
                    Log.Instance.LogMsg("restart, opened local filestream.", Log.Level.Information);

                    // check not too much data
                    if (fsLocal.Length >= total)
                    {
                        Log.Instance.LogMsg(m_localFile + " is larger than the file on the server. No data was transferred...", Log.Level.Error);
                        throw new Exception(_ResManager.GetString("String3", BLShared.CurrentUICulture)); //Local File length exceeds remote file..
                    }
                    Log.Instance.LogMsg("Restarting at " + fsLocal.Length + "...", Log.Level.Warning);
                }
                else
                {
                    // FileMode.Create truncates any existing local file, so this branch writes
                    // from zero bytes.
                    fsLocal = new FileStream(m_localFile, FileMode.Create, FileAccess.Write);
                    Log.Instance.LogMsg("Opened local filestream.", Log.Level.Information);
                }


                // open the FTP stream
                Log.Instance.LogMsg("Sending GET command.", Log.Level.Information);
                // The whole remote file is received into memory first. Progress is then reported
                // while copying that buffer to disk, not while bytes arrive from the server.
                stream = new MemoryStream();
                ftp.GetFile(m_remoteFile, stream, false);
                // Rewinds the stream so reading starts at the first received byte instead of at
                // the end.
                stream.Position = 0;

                // download the data and write it to the file
                byte[] buf = new byte[BUFFERSIZE];
                Log.Instance.LogMsg("Start reading in file.", Log.Level.Information);
                long bytes = 0;
                int read = stream.Read(buf, 0, buf.Length);
                bytes += read;
                Log.Instance.LogMsg("Downloading file " + m_remoteFile + "...", Log.Level.Information);
                m_Aborted = false;
                while (read > 0 && !m_Aborted)
                {
                    fsLocal.Write(buf, 0, read);
                    read = stream.Read(buf, 0, buf.Length);
                    bytes += read;

                    // Percent of the remote size read so far: with total 65,536 and bytes 32,768
                    // the delegate gets 50. bytes already includes the chunk just read, so the
                    // value runs one chunk ahead of what is written.
                    m_DelegateUpdateProgressBar((int)(bytes * 100 / total));
                    // Pumps pending UI messages so that a Cancel click can reach Abort while this
                    // loop runs on the UI thread.
                    Application.DoEvents();
                }

                // check if we got the whole file
                if (fsLocal.Length == total)
                {
                    Log.Instance.LogMsg(m_remoteFile + " downloaded successfully.", Log.Level.Information);
                    m_Success = true;
                }
            }
            catch (Exception e)
            {
                Log.Instance.LogMsg("ERROR:" + e.Message, Log.Level.Error);
                // Every failure, including the ones already prefixed above, is logged and rethrown
                // with one more localized prefix, so a message can carry two prefixes.
                throw new Exception(_ResManager.GetString("String4", BLShared.CurrentUICulture) + e.Message);  //Connection problem occurred: 
            }
            finally
            {
                if(fsLocal!= null)
                    fsLocal.Close();
                if(stream != null)
                    stream.Close();
                // Closing the connection is best effort: a failure here is logged and swallowed,
                // so it does not replace the transfer's exception or result.
                try
                {
                    if(ftp.IsConnected)
                        ftp.Close();
                }
                catch(Exception ex) {
                    Log.Instance.LogMsg("Could not succesfully close the FTP connection: " + ex.Message, Log.Level.Error);
                }
            }
        }

        /// <summary>
        /// Applies the host, port 21, binary type and passive mode to the client. It then adds an
        /// HTTP proxy when the system configuration has one enabled.
        /// </summary>
        private void setProperties()
        { 
            //Set connection properties
            ftp.Port = 21;                    
            ftp.Host = m_server;

            //Set data transfer properties for the FTP client
            ftp.FileTransferType = TransferType.Binary;
            ftp.DataTransferMode = TransferMode.Passive;  

            SysConfigBusinessLogic sysConfig = new SysConfigBusinessLogic();

            //Set networking configuration properties for the FTP client
            if (sysConfig.ProxySetting != null && sysConfig.ProxySetting.ProxySettingsEnabled)
            {
                int port;
                try
                {
                    port = Convert.ToInt32(sysConfig.ProxySetting.Port);
                }
                catch
                {
                    // A proxy port that Convert.ToInt32 cannot parse falls back to 8080.
                    port = 8080; //assume default
                }

                HttpProxyClient proxi = new HttpProxyClient();
                proxi.ProxyHost = sysConfig.ProxySetting.Address;
                proxi.ProxyPort = port;
                ftp.Proxy = proxi;

            }
        }

        /// <summary>
        /// The flag is set first so the copy loop stops at its next check. Then the client is told
        /// to abort its current operation.
        /// </summary>
        public void Abort()
        {
            m_Aborted = true;
            ftp.Abort();
        }

        #region Public properties
        public bool p_Abort
        {
            get { return m_Aborted; }
        }

        public bool p_Connected
        {
            get { return ftp.IsConnected; }
        }

        public bool p_Success
        {
            get { return m_Success; }
        }

        public long p_Filesize
        {
            get { return m_Filesize; }
        }

        public int p_Timeout
        {
            get { return ftp.TransferTimeout; }
            set { ftp.TransferTimeout = value; }
        }
        #endregion

        public override string ToString()
        {
            return "Server " + ftp.Host;
        }
    }

    /// <summary>
    /// Carries a downloaded byte count and a total so a handler can compute progress. Both values
    /// are fixed at construction.
    /// </summary>
    public class DownloadProgressChangedArgs : EventArgs
    {
        #region Internal attributes
        long _BytesDownload;
        long _TotalBytes;
        #endregion

        //Constructor
        public DownloadProgressChangedArgs(long BytesDownload, long TotalBytes)
        {
            _BytesDownload = BytesDownload;
            _TotalBytes = TotalBytes;
        }
        #region Public properties

        /// <summary>
        /// The currently downloaded bytes count.
        /// </summary>
        public long BytesDownloaded
        {
            get { return _BytesDownload; }
        }

        /// <summary>
        /// The total bytes/lenth of the file to be downloaded.
        /// </summary>
        public long TotalBytes
        {
            get { return _TotalBytes; }
        }
        #endregion


    }
}
