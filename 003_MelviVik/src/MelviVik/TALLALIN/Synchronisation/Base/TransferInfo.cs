using System.Diagnostics;

namespace MelviVik.TALLALIN.Synchronisation.Base
{
	/// <summary>
	/// Describes one transfer or command job. Every field can still be changed after construction.
	/// </summary>
	class TransferInfo
	{
		#region Properties
		private string m_localPath;
		public string p_localPath
		{
			get { return m_localPath; }
			set { m_localPath = value; }
		}

		private string m_remotePath;
		public string p_remotePath
		{
			get { return m_remotePath; }
			set { m_remotePath = value; }
		}
		
		private int m_filesize;
		/// <summary>
		/// Stored as int, so a size above int.MaxValue bytes cannot be held.
		/// </summary>
		public int p_filesize
		{
			get { return m_filesize; }
			set { m_filesize = value; }
		}

		private Direction m_direction;
		public Direction p_direction
		{
			get { return m_direction; }
			set { m_direction = value; }
		}

		private bool m_runInBackground;
		public bool p_runInBackground
		{
			get { return m_runInBackground; }
			set { m_runInBackground = value; }
		}

		private bool m_suppressLoggingOutput;
		public bool p_suppressLoggingOutput
		{
			get { return m_suppressLoggingOutput; }
			set { m_suppressLoggingOutput = value; }
		}
		#endregion Properties
		/// <summary>
		/// Members carry explicit numbers so that each keeps its value when members are added or
		/// reordered.
		/// </summary>
		public enum Direction
		{
			DownloadScp = 0,
			UploadScp = 1,
			Process = 2,
			ProcessScp = 3,
			Copy = 4,
			CopyScp = 5,
			Command = 6,
			CommandScp = 7,
			SystemCommandScp = 8,
			GARRALIA270Stop=9
		}
		/// <summary>
		/// Standard transfer constructor
		/// </summary>
		/// <param name="localPath">Path to the local file</param>
		/// <param name="remotePath">Path to the remote file</param>
		/// <param name="size">Size of the transferfile</param>
		/// <param name="dir">Direction of the transfer. Download,upload or process</param>
		/// <param name="runInBackground">True if process needs to run in the background</param>
		public TransferInfo(string localPath, string remotePath, int size, Direction dir, bool runInBackground)
		{
			m_localPath = localPath;
			m_remotePath = remotePath;
			m_filesize = size;
			m_direction = dir;
			m_runInBackground = runInBackground;
			// Logging output stays on unless the six-argument constructor is used to suppress it.
			m_suppressLoggingOutput = false;
		}
		/// <summary>
		/// Standard transfer constructor. With option to suppress logging output.
		/// </summary>
		/// <param name="localPath">Path to the local file</param>
		/// <param name="remotePath">Path to the remote file</param>
		/// <param name="size">Size of the transferfile</param>
		/// <param name="dir">Direction of the transfer. Download,upload or process</param>
		/// <param name="runInBackground">True if process needs to run in the background</param>
		/// <param name="suppressLoggingOutput">True if output needs to be suppressed</param>
		public TransferInfo(string localPath, string remotePath, int size, Direction dir, bool runInBackground, bool suppressLoggingOutput)
		{
			m_localPath = localPath;
			m_remotePath = remotePath;
			m_filesize = size;
			m_direction = dir;
			m_runInBackground = runInBackground;
			m_suppressLoggingOutput = suppressLoggingOutput;
		}
	}
}
