// Stand-in for Starksoft.Net.Ftp and Starksoft.Net.Proxy, the FTP client library the program
// was built against (not served by any registry). Only the members the program calls,
// handing the work on to the FluentFTP package.
using System;
using System.IO;

namespace Starksoft.Net.Ftp
{
    public enum TransferType
    {
        Binary,
        Ascii
    }

    public enum TransferMode
    {
        Passive,
        Active
    }

    public class FtpClient
    {
        private FluentFTP.FtpClient m_client;

        public FtpClient()
        {
            Port = 21;
            TransferTimeout = 30000;
        }

        public string Host { get; set; }
        public int Port { get; set; }
        public TransferType FileTransferType { get; set; }
        public TransferMode DataTransferMode { get; set; }
        public int TransferTimeout { get; set; }
        public Starksoft.Net.Proxy.HttpProxyClient Proxy { get; set; }

        public bool IsConnected
        {
            get { return m_client != null && m_client.IsConnected; }
        }

        public void Open(string user, string password)
        {
            if (Proxy == null)
            {
                m_client = new FluentFTP.FtpClient(Host, user, password, Port);
            }
            else
            {
                m_client = new FluentFTP.Proxy.SyncProxy.FtpClientHttp11Proxy(new FluentFTP.FtpProxyProfile
                {
                    ProxyHost = Proxy.ProxyHost,
                    ProxyPort = Proxy.ProxyPort,
                    FtpHost = Host,
                    FtpPort = Port,
                    FtpCredentials = new System.Net.NetworkCredential(user, password)
                });
            }
            m_client.Config.DataConnectionType = DataTransferMode == TransferMode.Passive ? FluentFTP.FtpDataConnectionType.PASV : FluentFTP.FtpDataConnectionType.PORT;
            m_client.Config.DownloadDataType = FileTransferType == TransferType.Binary ? FluentFTP.FtpDataType.Binary : FluentFTP.FtpDataType.ASCII;
            m_client.Config.ReadTimeout = TransferTimeout;
            m_client.Config.DataConnectionReadTimeout = TransferTimeout;
            m_client.Connect();
        }

        public void ChangeDirectory(string path)
        {
            m_client.SetWorkingDirectory(path);
        }

        public long GetFileSize(string file)
        {
            long size = m_client.GetFileSize(file);
            if (size < 0)
            {
                throw new IOException("The server has no file " + file + ".");
            }
            return size;
        }

        /// <summary>
        /// This stub ignores restart and always downloads from the start of the file, unlike
        /// Starksoft, where true resumes the transfer from the stream's current position.
        /// </summary>
        public void GetFile(string file, Stream outStream, bool restart)
        {
            if (!m_client.DownloadStream(outStream, file))
            {
                throw new IOException("The download of " + file + " failed.");
            }
        }

        public void Close()
        {
            m_client.Disconnect();
        }

        /// <summary>
        /// Ends a transfer in progress by closing the connection.
        /// </summary>
        public void Abort()
        {
            m_client.Dispose();
        }
    }
}

namespace Starksoft.Net.Proxy
{
    public class HttpProxyClient
    {
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
    }
}
