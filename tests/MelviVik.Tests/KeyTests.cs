using System;
using System.IO;
using System.Windows.Forms;
using MelviVik.TALLALIN;
using MelviVik.TALLALIN.Synchronisation;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The device's TCP protocol (port 3491) against its stand-in on 127.0.0.2.
    /// </summary>
    public class KeyTests
    {
        private const string DeviceState = "/tmp/melvivik-standins/tcp-device";

        [Fact]
        public void KeyUploadSendsTheKeyFileToTheDevice()
        {
            byte[] key = new byte[137];
            new Random().NextBytes(key);

            // as frmKeyUpload does for the USB address
            new TransferForm(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress, true).UploadKey(key);

            Assert.Equal(key, File.ReadAllBytes(Path.Combine(DeviceState, "key.bin")));
        }

        [Fact]
        public void WebserviceKeyEnabledShowsKeyBit20OfTheDevice()
        {
            using (GARRALIA270UserControl control = new GARRALIA270UserControl("127.0.0.9", null))
            {
                Button check = TestEnv.Field<Button>(control.UpdatePanel.Controls[0], "button1");
                string eeprom = Path.Combine(DeviceState, "eeprom.bin");

                byte[] data = File.ReadAllBytes(eeprom);
                data[146] = 0x10; // key bit 20
                File.WriteAllBytes(eeprom, data);
                Assert.Equal(new[] { "Webservice key enabled: True" }, Dialogs.Capture(check.PerformClick));

                data[146] = 0xEF;
                File.WriteAllBytes(eeprom, data);
                Assert.Equal(new[] { "Webservice key enabled: False" }, Dialogs.Capture(check.PerformClick));
            }
        }
    }
}
