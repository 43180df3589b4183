// Stand-in for FSM.DotNetSSH, the SharpSSH-style SSH/SCP library the program was built against
// (not served by any registry). Only the members the program calls, handing the work on to SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace FSM.DotNetSSH
{
    /// <summary>
    /// Reports a file transfer: source, destination, bytes transferred, total bytes and a message.
    /// </summary>
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);

    /// <summary>
    /// Runs commands on a remote host.
    /// </summary>
    public class SshExec
    {
        protected readonly string m_host;
        protected readonly string m_user;
        protected readonly string m_password;
        private SshClient m_client;

        public SshExec(string host, string user, string password)
        {
            m_host = host;
            m_user = user;
            m_password = password;
        }

        public void Connect()
        {
            m_client = new SshClient(m_host, m_user, m_password);
            m_client.Connect();
        }

        public bool Connected
        {
            get { return m_client != null && m_client.IsConnected; }
        }

        /// <summary>
        /// Runs a command and returns its exit status (-1 when the host ends the session first).
        /// </summary>
        public int RunCommand(string command, ref string stdout, ref string stderr)
        {
            using (SshCommand cmd = m_client.CreateCommand(command))
            {
                cmd.Execute();
                stdout = cmd.Result;
                stderr = cmd.Error;
                return cmd.ExitStatus;
            }
        }

        public void Close()
        {
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }
    }

    /// <summary>
    /// Copies files to and from a remote host, reporting start, progress and end.
    /// </summary>
    public class Scp
    {
        private readonly ScpClient m_client;

        public event FileTransferEvent OnTransferStart;
        public event FileTransferEvent OnTransferProgress;
        public event FileTransferEvent OnTransferEnd;

        public Scp(string host, string user, string password)
        {
            m_client = new ScpClient(host, user, password);
        }

        public void Connect()
        {
            m_client.Connect();
        }

        public void Close()
        {
            m_client.Dispose();
        }

        public void Get(string remoteFile, string localFile)
        {
            using (FileStream stream = File.Create(localFile))
            {
                Transfer(remoteFile, localFile, stream, report =>
                {
                    EventHandler<Renci.SshNet.Common.ScpDownloadEventArgs> progress = (s, e) => report(e.Downloaded, e.Size);
                    m_client.Downloading += progress;
                    try { m_client.Download(remoteFile, stream); }
                    finally { m_client.Downloading -= progress; }
                });
            }
        }

        public void Put(string localFile, string remoteFile)
        {
            using (FileStream stream = File.OpenRead(localFile))
            {
                Transfer(localFile, remoteFile, stream, report =>
                {
                    EventHandler<Renci.SshNet.Common.ScpUploadEventArgs> progress = (s, e) => report(e.Uploaded, e.Size);
                    m_client.Uploading += progress;
                    try { m_client.Upload(stream, remoteFile); }
                    finally { m_client.Uploading -= progress; }
                });
            }
        }

        /// <summary>
        /// Runs a copy, raising the start event once the size is known, then progress and end.
        /// </summary>
        private void Transfer(string src, string dst, Stream stream, Action<Action<long, long>> copy)
        {
            bool started = false;
            copy((done, size) =>
            {
                if (!started)
                {
                    started = true;
                    Raise(OnTransferStart, src, dst, 0, size);
                }
                Raise(OnTransferProgress, src, dst, done, size);
            });
            if (!started)
            {
                Raise(OnTransferStart, src, dst, 0, stream.Length);
            }
            Raise(OnTransferEnd, src, dst, stream.Length, stream.Length);
        }

        private static void Raise(FileTransferEvent handler, string src, string dst, long transferred, long total)
        {
            if (handler != null)
            {
                handler(src, dst, (int)transferred, (int)total, "");
            }
        }
    }

    namespace jsch
    {
        public class JSch
        {
            public Session getSession(string user, string host)
            {
                return new Session(user, host);
            }
        }

        /// <summary>
        /// An SSH session that is only opened to see whether the host answers.
        /// </summary>
        public class Session
        {
            private readonly string m_user;
            private readonly string m_host;
            private string m_password;
            private SshClient m_client;

            internal Session(string user, string host)
            {
                m_user = user;
                m_host = host;
            }

            /// <summary>
            /// This stub ignores the table, unlike JSch, where the entries (such as host-key
            /// checking) change how the session connects.
            /// </summary>
            public void setConfig(java.util.Hashtable config)
            {
            }

            public void setPassword(string password)
            {
                m_password = password;
            }

            public void connect(int timeoutMilliseconds)
            {
                m_client = new SshClient(m_host, m_user, m_password);
                m_client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                m_client.Connect();
            }

            public bool isConnected()
            {
                return m_client != null && m_client.IsConnected;
            }

            public void disconnect()
            {
                if (m_client != null)
                {
                    m_client.Dispose();
                    m_client = null;
                }
            }
        }
    }

    namespace java.util
    {
        public class Hashtable
        {
            private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

            /// <summary>
            /// A null value is stored here, unlike java.util.Hashtable, which throws on a null key
            /// or value.
            /// </summary>
            public void put(string key, string value)
            {
                m_values[key] = value;
            }
        }
    }
}
