/*
 * Provides one process-wide logger that passes each message to its registered observers: a per-day
 * log file, the debug output and a start-up splash window. Registering, copying the list for a
 * broadcast and terminating all lock the observer list, while the writes themselves run outside
 * the lock on a copy. ViewLog finds the file observer to show its file. Terminate ends and drops
 * every observer, so later messages go nowhere until new observers register.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SingletonLogger.Logger
{
    /// <summary>
    /// Application wide logger; every message is handed to the registered observers.
    /// </summary>
    public sealed class Log
    {
        /// <summary>
        /// Format prints the member's name as it stands, so Warning, WARNING and WARN produce
        /// different tags in the log text.
        /// </summary>
        public enum Level
        {
            DEBUG, Debug, INFORMATION, Information, INFO, INF, RELEASE,
            WARNING, Warning, WARN, ERROR, Error, ERR, CRITICAL
        }

        /// <summary>
        /// The instance is created when the type is initialised, and the private constructor
        /// prevents any other instance.
        /// </summary>
        private static readonly Log m_instance = new Log();
        /// <summary>
        /// This list is also the lock object for every access to it.
        /// </summary>
        private readonly List<LogObserver> m_observers = new List<LogObserver>();

        private Log()
        {
        }

        public static Log Instance
        {
            get { return m_instance; }
        }

        public void RegisterObserver(LogObserver observer)
        {
            lock (m_observers)
            {
                m_observers.Add(observer);
            }
        }

        /// <summary>
        /// Each observer timestamps the message with its own DateTime.Now call, so two outputs can
        /// differ by the time the earlier writes took.
        /// </summary>
        public void LogMsg(string msg, Level level)
        {
            LogObserver[] observers;
            lock (m_observers)
            {
                // Copying the list under the lock lets observers write without holding it. A slow
                // file write therefore does not block RegisterObserver.
                observers = m_observers.ToArray();
            }
            foreach (LogObserver observer in observers)
            {
                try
                {
                    // An exception from one observer is swallowed, so the remaining observers
                    // still receive the message.
                    observer.Write(DateTime.Now, level, msg);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Ends all observers (closes the splash window, flushes the log file).
        /// </summary>
        public void Terminate()
        {
            lock (m_observers)
            {
                foreach (LogObserver observer in m_observers)
                {
                    // Terminate is called while the lock is held, so a LogMsg from another thread
                    // waits until every observer has ended and the list is cleared.
                    observer.Terminate();
                }
                m_observers.Clear();
            }
        }

        /// <summary>
        /// Opens the current log file in a viewer window.
        /// </summary>
        public void ViewLog()
        {
            FileLogger fileLogger;
            lock (m_observers)
            {
                // Find returns the first FileLogger registered, or null; casting null is allowed
                // and falls into the check below.
                fileLogger = (FileLogger)m_observers.Find(o => o is FileLogger);
            }
            if (fileLogger == null || !File.Exists(fileLogger.p_FileName))
            {
                return;
            }
            Form viewer = new Form();
            viewer.Text = fileLogger.p_FileName;
            viewer.Size = new Size(800, 500);
            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Both;
            text.Dock = DockStyle.Fill;
            // FileShare.ReadWrite lets the file be read while FileLogger still has it open for
            // appending.
            using (StreamReader reader = new StreamReader(new FileStream(fileLogger.p_FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text.Text = reader.ReadToEnd();
            }
            // This places the caret after the last character, at the newest entries.
            text.Select(text.TextLength, 0);
            viewer.Controls.Add(text);
            viewer.Show();
        }
    }

    public abstract class LogObserver
    {
        public abstract void Write(DateTime time, Log.Level level, string msg);

        public virtual void Terminate()
        {
        }

        protected static string Format(DateTime time, Log.Level level, string msg)
        {
            // The result reads as the timestamp with milliseconds, then the level name in
            // brackets, then the message.
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg;
        }
    }

    /// <summary>
    /// Writes the messages to a log file in the given folder.
    /// </summary>
    public class FileLogger : LogObserver
    {
        private readonly string m_fileName;

        public FileLogger(string folder)
        {
            Directory.CreateDirectory(folder);
            // The name is fixed at construction, so a run that passes midnight keeps writing to
            // the first day's file. Runs on the same day append to one file.
            m_fileName = Path.Combine(folder, "MelviVik_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        public string p_FileName
        {
            get { return m_fileName; }
        }

        public override void Write(DateTime time, Log.Level level, string msg)
        {
            // The lock serialises appends from threads calling LogMsg at the same time.
            lock (this)
            {
                File.AppendAllText(m_fileName, Format(time, level, msg) + System.Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Writes the messages to the debug output.
    /// </summary>
    public class DebugLogger : LogObserver
    {
        public override void Write(DateTime time, Log.Level level, string msg)
        {
            System.Diagnostics.Debug.WriteLine(Format(time, level, msg));
        }
    }

    /// <summary>
    /// Shows a splash window with an image and the latest message while the program starts;
    /// it closes a second after the last start-up message.
    /// </summary>
    public class SplashLogger : LogObserver
    {
        private Form m_form;
        private Label m_label;
        /// <summary>
        /// This is a WinForms timer, so its Tick event runs on the UI thread that created it.
        /// </summary>
        private Timer m_timer = new Timer();

        public SplashLogger() : this(null)
        {
        }

        public SplashLogger(Bitmap image)
        {
            m_form = new Form();
            m_form.FormBorderStyle = FormBorderStyle.None;
            m_form.StartPosition = FormStartPosition.CenterScreen;
            m_form.ShowInTaskbar = false;
            m_form.BackColor = Color.White;
            // The extra 24 pixels hold the bottom label, leaving the image its full size above it.
            // Without an image, the window is 400 by 224.
            m_form.ClientSize = image != null ? new Size(image.Width, image.Height + 24) : new Size(400, 224);
            PictureBox picture = new PictureBox();
            picture.Image = image;
            picture.Dock = DockStyle.Fill;
            m_label = new Label();
            m_label.Dock = DockStyle.Bottom;
            m_label.Height = 24;
            m_form.Controls.Add(picture);
            m_form.Controls.Add(m_label);
            m_form.Show();
            // The immediate Refresh paints the window even if no message loop is running yet
            // during start-up.
            m_form.Refresh();
            m_timer.Interval = 1000;
            // The window therefore closes one second after it opens, or one second after the last
            // message shown.
            m_timer.Tick += (sender, e) => Terminate();
            m_timer.Start();
        }

        public override void Write(DateTime time, Log.Level level, string msg)
        {
            // A message from a thread other than the UI thread is dropped rather than marshalled.
            // Once the form is disposed and set to null, every message is dropped.
            if (m_form != null && !m_form.InvokeRequired)
            {
                m_label.Text = msg;
                m_form.Refresh();
                m_timer.Stop();
                // Stopping and starting again restarts the full one-second countdown.
                m_timer.Start();
            }
        }

        public override void Terminate()
        {
            // A call from another thread leaves the window and timer running. The timer's own
            // tick, on the UI thread, closes it later.
            if (m_form != null && !m_form.InvokeRequired)
            {
                m_timer.Stop();
                m_form.Dispose();
                m_form = null;
            }
        }
    }
}
