using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler accepts the ModuleInitializer attribute on Init when the
    /// target framework lacks the type; the compiler recognises the attribute by its full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace MelviVik.Tests
{
    /// <summary>
    /// Gives every test run its own data folder ($PUBLIC) before the program's folders are first read,
    /// and points the program's device and server addresses at the stand-ins (Mono reads the settings
    /// from the test host's configuration, not from this assembly's App.config).
    /// </summary>
    static class TestEnv
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings["Device_GARRALIA2xx_IPAddress"] = "127.0.0.2";
            settings["Device_GARRALIA340_IPAddress"] = "127.0.0.3";
            settings["Device_RAPSODYBOX_IPAddress"] = "127.0.0.4";
            settings["FtpTest_Host"] = "127.0.0.1";
            settings["Input_CheckerCOMPort_DefaultValue"] = "/dev/ttyUSB9";
            Directory.CreateDirectory(PublicFolder);
        }

        /// <summary>
        /// The process id keeps folders of concurrent runs apart.
        /// </summary>
        public static readonly string PublicFolder = Path.Combine(Path.GetTempPath(), "melvivik-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        static TestEnv()
        {
            Directory.CreateDirectory(PublicFolder);
            Environment.SetEnvironmentVariable("PUBLIC", PublicFolder);
            // The program's log output goes to the Log folder under DataFolder.
            SingletonLogger.Logger.Log.Instance.RegisterObserver(new SingletonLogger.Logger.FileLogger(Path.Combine(DataFolder, "Log")));
        }

        public static string DataFolder
        {
            get { return Path.Combine(PublicFolder, "Documents", "GARRALIA", "MelviVik"); }
        }

        public static T Field<T>(object owner, string name)
        {
            // Looks up instance fields of the runtime type, public or not. A missing name gives a
            // null FieldInfo and so a NullReferenceException, and a wrong T gives an
            // InvalidCastException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }

    /// <summary>
    /// Runs an action on this thread and answers the message boxes it shows, recording "caption: text".
    /// </summary>
    static class Dialogs
    {
        public static List<string> Capture(Action action)
        {
            List<string> shown = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which keeps running
            // inside a modal message box, so the boxes opened by the action are answered while the
            // action waits.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // The open forms are copied first because closing one changes the collection.
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (form.GetType().Name.Contains("MessageBox"))
                    {
                        // If the box has no msgbox_text field, only its caption is recorded,
                        // followed by ": ".
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        shown.Add(form.Text + ": " + (text != null ? text.GetValue(form) : ""));
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped in finally so that a failing action leaves no timer behind
                // to close later dialogs.
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }

        /// <summary>
        /// FormCollection is not generic; this yields its items as Form for the list copy above.
        /// </summary>
        private static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
            {
                yield return form;
            }
        }
    }
}
