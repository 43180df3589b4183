using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace MelviVik.Tests
{
    /// <summary>
    /// Gives every test run its own data folder ($PUBLIC) before the program's folders are first read.
    /// </summary>
    static class TestEnv
    {
        public static readonly string PublicFolder = Path.Combine(Path.GetTempPath(), "melvivik-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        static TestEnv()
        {
            Directory.CreateDirectory(PublicFolder);
            Environment.SetEnvironmentVariable("PUBLIC", PublicFolder);
        }

        public static string DataFolder
        {
            get { return Path.Combine(PublicFolder, "Documents", "GARRALIA", "MelviVik"); }
        }

        public static T Field<T>(object owner, string name)
        {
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
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (form.GetType().Name.Contains("MessageBox"))
                    {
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
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }

        private static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
            {
                yield return form;
            }
        }
    }
}
