using System;
using System.IO;
using System.Linq;
using System.Text;
using MelviVik.TALLALIN;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// "Update Device" against the stand-ins: the SSH device (127.0.0.2), the FTP server (127.0.0.1)
    /// and the update catalogue (test-catalogue.xml) that the update-server replacement reads.
    /// </summary>
    public class UpdateDeviceTests
    {
        private const string DeviceRoot = "/tmp/melvivik-standins/ssh-device/upper";
        internal const string FtpRoot = "/tmp/melvivik-standins/ftp/root";

        /// <summary>
        /// Puts an image on the FTP stand-in and returns its catalogue line.
        /// </summary>
        internal static string Image(int id, string software, string type, int version, string file, byte[] content)
        {
            // Each image gets its own folder test/<id>, matching its path attribute, so entries
            // with the same file name do not overwrite each other.
            Directory.CreateDirectory(Path.Combine(FtpRoot, "test", id.ToString()));
            File.WriteAllBytes(Path.Combine(FtpRoot, "test", id.ToString(), file), content);
            // The user and password values are XML-escaped so their angle brackets survive inside
            // the attribute.
            return string.Format("<image id='{0}' software='{1}' type='{2}' version='{3}' host='127.0.0.1' user='&lt;FTP_USER&gt;' password='&lt;FTP_PASSWORD&gt;' path='test/{0}' file='{4}' />",
                id, software, type, version, file);
        }

        internal static void Catalogue(params string[] entries)
        {
            // Writes next to the test assembly and replaces the whole catalogue on each call.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-catalogue.xml"), "<catalogue>" + string.Concat(entries) + "</catalogue>");
        }

        /// <summary>
        /// Clicks "Update Device" on a device screen for the address (message boxes off) and returns its status.
        /// </summary>
        private static string UpdateDevice(string address, bool ignoreInvalidLicense)
        {
            using (GARRALIA270UserControl control = new GARRALIA270UserControl(address, null))
            {
                OnlineMode online = (OnlineMode)control.UpdatePanel.Controls[0];
                // With message boxes off, the result is read from the status label instead.
                online.ShowMessageBoxes = false;
                online.IgnoreInvalidLicense = ignoreInvalidLicense;
                online.Btn_UpdateDevice.PerformClick();
                return control.lbl_UpdateStatus.Text;
            }
        }

        [Fact]
        public void UpdateDeviceUploadsTheNewerImagesAndRestartsTheFirmware()
        {
            string marker = Guid.NewGuid().ToString("N");
            // The firmware is a shell script that logs "started" with this run's marker and then
            // sleeps, so the device log shows whether the uploaded file was actually started; the
            // 300 '#' characters pad its size.
            byte[] firmware = Encoding.ASCII.GetBytes("#!/bin/sh\necho \"started " + marker + "\" >> /home/garralia270app.log\nexec sleep 1000\n" + new string('#', 300) + "\n");
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(marker, 40)));
            Catalogue(Image(101, "DEVICE2XX", "ELF", 906, "garralia270app", firmware),
                      Image(102, "DEVICE2XX", "TAR", 1, "test-data.tar", data),
                      Image(103, "DEVICE2XX", "KERNEL", 906, "uImage", data));
            // Deleting the connection file first means the later assertion proves the update wrote
            // it.
            File.Delete(Path.Combine(TestEnv.DataFolder, "deviceConnection.xml"));

            Assert.StartsWith("The device has been updated successfully.", UpdateDevice(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress, true));

            Assert.Equal(firmware, File.ReadAllBytes(DeviceRoot + "/usr/sbin/garralia270app"));
            Assert.Equal(data, File.ReadAllBytes(DeviceRoot + "/home/test-data.tar"));
            Assert.False(File.Exists(DeviceRoot + "/uboot/uImage.update"), "kernel 906 is not newer than the device's");
            string[] log = File.ReadAllLines(DeviceRoot + "/home/garralia270app.log");
            // The last two log lines must be a stop followed by the start of the new firmware, in
            // that order.
            Assert.StartsWith("stopped", log[log.Length - 2]);
            Assert.Equal("started " + marker, log[log.Length - 1]);
            Assert.Contains("<GARRALIA270IP>127.0.0.2</GARRALIA270IP>", File.ReadAllText(Path.Combine(TestEnv.DataFolder, "deviceConnection.xml")));
        }

        [Fact]
        public void UpdateDeviceUploadsNothingWhenNoImageIsNewerOrTheDeviceIsUnreachable()
        {
            string marker = Guid.NewGuid().ToString("N");
            // Version 905 is expected not to be newer than the device's firmware, so nothing may
            // be uploaded.
            Catalogue(Image(104, "DEVICE2XX", "FIRMWARE", 905, "garralia270app", Encoding.ASCII.GetBytes(marker + new string('#', 200))));

            Assert.Equal("Device 1001 is up to date.", UpdateDevice(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress, true));
            Assert.DoesNotContain(marker, File.ReadAllText(DeviceRoot + "/usr/sbin/garralia270app"));

            Assert.StartsWith("An error occurred while updating the device. Could not connect to the device.", UpdateDevice("127.0.0.9", true));
        }

        [Fact]
        public void UpdateDeviceStopsWithoutAValidLicence()
        {
            // With the invalid licence no longer ignored, the status reports only the missing
            // licence.
            Assert.Equal("No valid DynamicUpdate software license! Device will not be updated.", UpdateDevice(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress, false));
        }
    }
}
