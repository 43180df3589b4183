/*
 * Starts the application. It sets up WinForms rendering, registers file, debug and splash
 * observers on the singleton Log, and then gates the main form behind a license check. If no
 * license is active, a license dialog is shown. Cancel ends the process. Ignore goes on to the
 * main form without checking again. Any other result checks the license a second time and exits if
 * it is still inactive. The main form only starts once one of these paths falls through.
 */
using System;
using System.Windows.Forms;
using SingletonLogger.Logger;
using System.Security.Permissions;
using NormeDex.Business;
using NormeDex.License;

namespace NormeDex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // These two calls must come before any form or control is created, which is why they
            // run ahead of the license dialog.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //instantiate loggers and register them
            Log log = Log.Instance;
            FileLogger fileLogger = new FileLogger(BusinessLogic.p_LoggerFolder);
            DebugLogger debugLogger = new DebugLogger();
            SplashLogger splashLogger = new SplashLogger();
            // The three observers are registered before the first message is logged, so "Starting
            // application." reaches the debug output, the log file and the splash screen.
            log.RegisterObserver(debugLogger);
            log.RegisterObserver(fileLogger);
            log.RegisterObserver(splashLogger);
            Log.Instance.LogMsg("Starting application.", Log.Level.INFORMATION);

            //check licence
            Log.Instance.LogMsg("Checking license information.", Log.Level.DEBUG);
            LicenseLogic license = new LicenseLogic();
            // CheckForValidLicence is always called before CheckActiveLicence. The same pair is
            // repeated after the dialog closes so that anything entered in the dialog is taken
            // into account.
            license.CheckForValidLicence();
            if (!license.CheckActiveLicence())
            {
                Log.Instance.LogMsg("No valid software license.", Log.Level.WARN);
                LicenceForm licForm = new LicenceForm();
                licForm.ShowLanguageList = true;
                DialogResult res = licForm.ShowDialog();
                if (res == DialogResult.Cancel) 
                {
                    if (Application.MessageLoop)
                    {
                        // WinForms app
                        log.Terminate();
                        Application.Exit();
                    }
                    else
                    {
                        // Console app 
                        log.Terminate();
                        SecurityPermission securityPermission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                        // Demand throws a SecurityException if the calling code lacks
                        // unmanaged-code permission. Environment.Exit is then reached only when
                        // that permission is granted, and it ends the process with exit code 1.
                        securityPermission.Demand();
                        System.Environment.Exit(1);
                    }
                }
                else if (res != DialogResult.Ignore)
                {
                    license.CheckForValidLicence();
                    if (!license.CheckActiveLicence()) 
                    { 
                        MessageBox.Show("No valid software license active.", "License warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        if (Application.MessageLoop)
                        {
                            // WinForms app
                            log.Terminate();
                            Application.Exit();
                        }
                        else
                        {
                            // Console app 
                            log.Terminate();
                            SecurityPermission securityPermission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                            securityPermission.Demand();
                            System.Environment.Exit(1);
                        }
                    }
                }
            }

            //display main form
            Application.Run(new MainForm());
        }
    }
}
