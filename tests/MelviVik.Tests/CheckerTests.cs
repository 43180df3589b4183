using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MelviVik.TALLALIN;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The CHECKER stand-in on /dev/ttyUSB9 (a pty; the test host runs with stubs/checker's LD_PRELOAD shim).
    /// </summary>
    public class CheckerTests
    {
        private const string CheckerState = "/tmp/melvivik-standins/checker";

        /// <summary>
        /// Checks the condition every 50 ms until it holds or the seconds pass, calling
        /// Application.DoEvents each round so the form's queued messages are handled on this thread
        /// while the test waits. It returns the condition's value after the loop, so a condition
        /// that comes true just as the time runs out still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }

        private static void Signal(string signal)
        {
            Process.Start("kill", "-" + signal + " " + File.ReadAllText(Path.Combine(CheckerState, "pid")).Trim()).WaitForExit();
        }

        [Fact]
        public void DeviceScreenFindsTheCheckerAndFlashesItsFirmware()
        {
            byte[] image = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 40).Select(i => "checker image line " + i + "\n")));
            // Both records carry the same PCB serial, which ties the device to its PCB. The
            // device's firmwareVersion 12500 is below the image's 12501, so the catalogue offers
            // the image as newer.
            string[] checkerRecords = { "<pcb serial='4D56494B43484B52000010010000010E' pcbNr='270' issue='5' />",
                "<device id='7' equipmentNr='1001' pcbSerial='4D56494B43484B52000010010000010E' type='GARRALIA270IDVC' firmwareVersion='12500' />" };
            UpdateDeviceTests.Catalogue(new[] { UpdateDeviceTests.Image(201, "Checker", "FIRMWARE", 12501, "checker-1.2.501.bin", image) }.Concat(checkerRecords).ToArray());
            File.Delete(Path.Combine(TestEnv.DataFolder, "deviceConnection.xml"));
            // Bytes 64 to 66 of the EEPROM are kept and checked again after the update, to show
            // that flashing leaves them as they were.
            byte[] calibrationDate = File.ReadAllBytes(Path.Combine(CheckerState, "eeprom.bin")).Skip(64).Take(3).ToArray();
            Properties.Settings.Default["Device_GARRALIA2xx_IPAddress"] = "127.0.0.5"; // no SSH device answers

            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    GARRALIA270UserControl control = TestEnv.Field<GARRALIA270UserControl>(form, "m_deviceControl");
                    OnlineMode online = (OnlineMode)control.UpdatePanel.Controls[0];

                    // found once the CHECKER's data and its extranet records are read
                    Assert.True(WaitFor(() => control._checkerUpdater != null && control._checkerUpdater.DeviceChecker, 120));
                    Assert.Equal(GARRALIA270UserControl.DeviceTypeDetected.CHECKER, control.DeviceConnect);
                    Assert.True(online.Btn_UpdateDevice.Enabled);
                    Assert.Equal("/dev/ttyUSB9", TestEnv.Field<TextBox>(control, "txtIPAddress").Text);

                    online.IgnoreInvalidLicense = true;
                    List<string> status = new List<string>();
                    // Non-string statuses are stored as null. The asserts join the whole list into
                    // their failure message, so a failing run shows every status it saw.
                    control.p_DelegateUpdateStatus = s => status.Add(s as string);
                    // Removed first, so the bytes read afterwards can only come from this update.
                    File.Delete(Path.Combine(CheckerState, "flashed.bin"));
                    online.Btn_UpdateDevice.PerformClick();

                    Assert.True(status.Contains("100% Firmware updated."), string.Join(" | ", status));
                    Assert.Equal(image, File.ReadAllBytes(Path.Combine(CheckerState, "flashed.bin")));
                    Assert.Equal(calibrationDate, File.ReadAllBytes(Path.Combine(CheckerState, "eeprom.bin")).Skip(64).Take(3).ToArray());

                    // a CHECKER that does not answer "boot" is not reported updated
                    Assert.True(WaitFor(() => status.Last() == "", 10), "the status is cleared after an update");
                    // Cleared so that the second attempt's messages are judged on their own.
                    status.Clear();
                    Signal("STOP");
                    try
                    {
                        online.Btn_UpdateDevice.PerformClick();
                    }
                    finally
                    {
                        Signal("CONT");
                    }
                    Assert.True(status.Contains("100% Update failed."), string.Join(" | ", status));
                    Assert.DoesNotContain("100% Firmware updated.", status);

                    // an image the FTP server does not have, or an update server that fails, is no update
                    online.ShowMessageBoxes = false;
                    string missing = UpdateDeviceTests.Image(202, "Checker", "FIRMWARE", 12502, "checker-1.2.502.bin", image);
                    // The image's file is deleted from the FTP root, so the catalogue lists an
                    // image the server cannot deliver.
                    File.Delete(Path.Combine(UpdateDeviceTests.FtpRoot, "test", "202", "checker-1.2.502.bin"));
                    UpdateDeviceTests.Catalogue(new[] { missing }.Concat(checkerRecords).ToArray());
                    Assert.False(control._checkerUpdater.UpdateFirmware(true, online));
                    // An unclosed tag leaves the catalogue unreadable, so the update server's
                    // request fails.
                    UpdateDeviceTests.Catalogue("<image");
                    Assert.False(control._checkerUpdater.UpdateFirmware(true, online));
                    form.Close(); // ends the CHECKER polling
                }
            }
            finally
            {
                // Puts the address setting back whether or not the test passed.
                Properties.Settings.Default["Device_GARRALIA2xx_IPAddress"] = "127.0.0.2";
            }
        }
    }
}
