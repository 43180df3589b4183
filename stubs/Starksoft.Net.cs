// Stand-in for Starksoft.Net.Ftp and Starksoft.Net.Proxy, the FTP client library the program
// was built against (not served by any registry). Only the members the program calls,
// handing the work on to .NET's FtpWebRequest.
using System;
using System.IO;
using System.Net;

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
        private NetworkCredential m_credentials;
        private string m_directory = "/";
        private FtpWebRequest m_request;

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

        public bool IsConnected
        {
            get { return m_credentials != null; }
        }

        /// <summary>
        /// Logs in; the server is asked for the current folder so that a wrong host or login fails here.
        /// </summary>
        public void Open(string user, string password)
        {
            m_credentials = new NetworkCredential(user, password);
            try
            {
                Send(WebRequestMethods.Ftp.PrintWorkingDirectory, "/").Close();
            }
            catch
            {
                m_credentials = null;
                throw;
            }
        }

        public void ChangeDirectory(string path)
        {
            string directory = path.EndsWith("/") ? path : path + "/";
            Send(WebRequestMethods.Ftp.ListDirectory, directory).Close();
            m_directory = directory;
        }

        public long GetFileSize(string file)
        {
            using (FtpWebResponse response = Send(WebRequestMethods.Ftp.GetFileSize, m_directory + file))
            {
                return response.ContentLength;
            }
        }

        public void GetFile(string file, Stream outStream, bool restart)
        {
            using (FtpWebResponse response = Send(WebRequestMethods.Ftp.DownloadFile, m_directory + file))
            using (Stream stream = response.GetResponseStream())
            {
                stream.CopyTo(outStream);
            }
        }

        public void Close()
        {
            m_credentials = null;
        }

        public void Abort()
        {
            FtpWebRequest request = m_request;
            if (request != null)
            {
                request.Abort();
            }
            m_credentials = null;
        }

        private FtpWebResponse Send(string method, string path)
        {
            if (m_credentials == null)
            {
                throw new InvalidOperationException("Not connected.");
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new UriBuilder("ftp", Host, Port, path).Uri);
            request.Method = method;
            request.Credentials = m_credentials;
            request.UseBinary = FileTransferType == TransferType.Binary;
            request.UsePassive = DataTransferMode == TransferMode.Passive;
            request.Timeout = TransferTimeout;
            request.ReadWriteTimeout = TransferTimeout;
            request.KeepAlive = false;
            request.Proxy = null;
            m_request = request;
            return (FtpWebResponse)request.GetResponse();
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
