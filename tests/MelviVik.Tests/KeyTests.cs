using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARRALIA.SharedClasses;
using MelviVik.TALLALIN;
using MelviVik.TALLALIN.Synchronisation;
using MisaRel.Communication.TALLALIN;
using WeldeTor.Synchronisation.Base.Messages;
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
            // 137 random bytes on each run, so a key.bin left over from an earlier run cannot
            // match by chance.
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
                // Capture records "caption: text", so the caption holds the question and the text
                // holds the answer; eeprom.bin is rewritten before each click, so each answer
                // reflects the byte written just before.
                Assert.Equal(new[] { "Webservice key enabled: True" }, Dialogs.Capture(check.PerformClick));

                // 0xEF is 0x10 with every bit inverted, so it clears exactly the bit set above and
                // sets the other seven.
                data[146] = 0xEF;
                File.WriteAllBytes(eeprom, data);
                Assert.Equal(new[] { "Webservice key enabled: False" }, Dialogs.Capture(check.PerformClick));
            }

            // no connection to the device is left open (/proc/net/tcp: remote 127.0.0.2:3491, state established)
            Assert.DoesNotContain(File.ReadAllLines("/proc/net/tcp").Skip(1), line =>
            {
                // Skip(1) drops the header row; after splitting on spaces, field 2 is the remote
                // address and field 3 the connection state, where 01 means established.
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return fields[2] == "0200007F:0DA3" && fields[3] == "01";
            });
        }

        [Fact]
        public void DeviceInformationWrittenToTheEepromReadsBack()
        {
            GARRALIADeviceInfo written = new GARRALIADeviceInfo { p_PcbNr = 270, p_DeviceNr = 1001, p_PcbIssue = 5, p_BatchNr = 7, p_BatchMonth = 3, p_BatchYear = 21 };
            DigitalMessageTransfer transfer = new DigitalMessageTransfer(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress);

            transfer.WriteDeviceInformation(written);
            GARRALIADeviceInfo read = null;
            transfer.ReadDeviceInformation(ref read);

            // The six fields go into long arrays so one assertion checks them all, in the order
            // they were written.
            Assert.Equal(new long[] { 270, 1001, 5, 7, 3, 21 }, new long[] { read.p_PcbNr, read.p_DeviceNr, read.p_PcbIssue, read.p_BatchNr, read.p_BatchMonth, read.p_BatchYear });
        }

        [Fact]
        public void SetTimeDateSendsTheGivenTime()
        {
            new TransferForm(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress, true).SetTimeDate(new DateTime(2021, 3, 4, 5, 6, 7));

            // Only the last logged command is checked. The time reads hours:minutes:seconds and
            // the date day-month-year, each part two digits, so hour 5 becomes 05 and day 4, month
            // 3 become 04-03; the surrounding spaces stop a match inside a longer token.
            Assert.Contains(" settime 05:06:07 04-03-2021 ", File.ReadAllLines(Path.Combine(DeviceState, "commands.log")).Last());
        }

        [Fact]
        public void DcAdcReplyGivesItsValue()
        {
            byte[] reply = { 2, 0, 9, 137, 0, 0, 0, 0, 3 };
            // Bytes 4 to 7 of the reply are overwritten with 1.5f in this machine's byte order;
            // the other bytes stay as written.
            BitConverter.GetBytes(1.5f).CopyTo(reply, 4);
            float value = 0;

            // A return of 0 is taken as success, and the decoded float arrives through value.
            Assert.Equal(0, new AnalogMessages().HandleDCADCReadReplyMessage(reply, reply.Length, ref value));
            Assert.Equal(1.5f, value);
        }

        [Fact]
        public void CalibrationUpperFrequencyIsTheCompensationsOne()
        {
            CalibrationData calibration = new CalibrationData { p_upperFrequency = 5000000 };

            // Reading through the CompensationInfo type checks that the value set on
            // CalibrationData is the one CompensationInfo reports.
            Assert.Equal(5000000, ((CompensationInfo)calibration).p_upperFrequency);
        }
    }
}
