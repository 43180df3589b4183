/*
 * Starts the Windows Forms application: it sets the shared culture, wires a singleton logger to
 * debug, file and splash observers, then checks the license before the main form opens. If no
 * license is active, a license dialog is shown. Cancel ends the process, Ignore goes on without a
 * license, and any other result runs a second check that ends the process if it still fails. Only
 * the paths that don't exit reach Application.Run with the main form.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using MelviVik.Base_Classes;
using MelviVik.Business;
using MelviVik.License;

namespace MelviVik
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // These rendering settings must be applied before any window exists, so they come
            // ahead of the splash logger and the license dialog.
            Application.SetCompatibleTextRenderingDefault(false);

            Base_Classes.BLShared.CurrentCulture = Base_Classes.BLShared.DefaultCulture;
            // The UI culture is copied from the working culture, so both start from the same
            // default.
            Base_Classes.BLShared.CurrentUICulture = Base_Classes.BLShared.CurrentCulture;

            SingletonLogger.Logger.Log logInstance = SingletonLogger.Logger.Log.Instance;
            SingletonLogger.Logger.FileLogger fLog = new SingletonLogger.Logger.FileLogger(BusinessLogic.p_LoggerFolder);
            SingletonLogger.Logger.DebugLogger dlog = new SingletonLogger.Logger.DebugLogger();
            SingletonLogger.Logger.SplashLogger slog = new SingletonLogger.Logger.SplashLogger(Properties.Resources.NormeDex);

            // Observers are registered before the first LogMsg, so the startup messages reach the
            // debug, file and splash outputs.
            logInstance.RegisterObserver(dlog);
            logInstance.RegisterObserver(fLog);
            logInstance.RegisterObserver(slog);

            SingletonLogger.Logger.Log.Instance.LogMsg("Starting application.", SingletonLogger.Logger.Log.Level.RELEASE);
            SingletonLogger.Logger.Log.Instance.LogMsg("Checking license information.", SingletonLogger.Logger.Log.Level.DEBUG);

            LicenseLogic licInfo = new LicenseLogic();
            // CheckForValidLicence refreshes the state that CheckActiveLicence then reports. The
            // same pair runs again after the dialog, so a license entered there is picked up.
            licInfo.CheckForValidLicence();

            if (!licInfo.CheckActiveLicence())
            {
                SingletonLogger.Logger.Log.Instance.LogMsg("No valid software license.", SingletonLogger.Logger.Log.Level.ERROR);

                LicenceForm licenceForm = new LicenceForm();

                licenceForm.ShowLanguageList = true;

                // Cancel quits. Ignore skips to the main form without a second check. Any other
                // result re-checks the license.
                DialogResult result = licenceForm.ShowDialog();

                if (result == DialogResult.Cancel)
                {
                    if (Application.MessageLoop)
                    {
                        // The logger is terminated before each exit, so its observers are shut
                        // down first.
                        logInstance.Terminate();
                        Application.Exit();
                    }
                    else
                    {
                        logInstance.Terminate();
                        SecurityPermission securityPermission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                        // The unmanaged-code permission is demanded explicitly before
                        // Environment.Exit ends the process with code 1.
                        securityPermission.Demand();
                        Environment.Exit(1);
                    }
                }
                else if (result != DialogResult.Ignore)
                {
                    licInfo.CheckForValidLicence();

                    if (!licInfo.CheckActiveLicence())
                    {
                        MessageBox.Show("No valid software license active.", "License warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        if (Application.MessageLoop)
                        {
                            logInstance.Terminate();
                            Application.Exit();
                        }
                        else
                        {
                            logInstance.Terminate();
                            SecurityPermission securityPermission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                            securityPermission.Demand();
                            Environment.Exit(1);
                        }
                    }
                }
            }

            Application.Run(new MainForm());
        }
    }
}
