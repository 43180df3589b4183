/*
 * Holds the description of one file transfer: a local path, a remote path, a size in bytes and
 * whether it is a download or an upload. The constructor sets all four values, and each one can be
 * read or replaced through its property without validation.
 */
using System;

namespace WeldeTor.Synchronisation.Base
{
    class TransferInfo
    {
        private Direction m_direction;
        private String    m_localPath;
        private String    m_remotePath;
        /// <summary>
        /// Held as int, the same width as the size HandleDownloadFileSizeReplyMessage decodes,
        /// whereas CreateFileSizeMessage reports the size as a long.
        /// </summary>
        private int       m_filesize;

        //constructor
        public TransferInfo(String localPath, String remotePath, int size, Direction dir)
        {
            m_localPath     = localPath;
            m_remotePath    = remotePath;
            m_filesize      = size;
            m_direction     = dir;
        }

        //enum direction
        public enum Direction
        {
            Download,
            Upload
        }

        //properties
        public String p_localPath
        {
            set
            {
                m_localPath = value;
            }
            get
            {
                return m_localPath;
            }
        }

        public String p_remotePath
        {
            set
            {
                m_remotePath = value;
            }
            get
            {
                return m_remotePath;
            }
        }

        public int p_filesize
        {
            set
            {
                m_filesize = value;
            }
            get
            {
                return m_filesize;
            }
        }

        public Direction p_direction
        {
            set
            {
                m_direction = value;
            }
            get
            {
                return m_direction;
            }
        }
    }
}
