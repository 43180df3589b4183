/*
 * Two tests of the device screen, each built with a fixed address so that it does not search for
 * devices. The first test feeds good and bad custom addresses to ValidateIPAddress and checks the
 * captured dialogs and the stored address. The second test sends Ctrl+T through the protected
 * ProcessDialogKey and compares the downloaded ftpTestFile with the FTP server's copy.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MelviVik.TALLALIN;
using Xunit;

namespace MelviVik.Tests
{
    public class DeviceScreenTests
    {
        [Fact]
        public void CustomAddressMustBeFourNumbersBelow255()
        {
            // a control given an address does not search for devices
            using (GARRALIA270UserControl control = new GARRALIA270UserControl("127.0.0.9", null))
            {
                TestEnv.Field<RadioButton>(control, "btn_Custom").Checked = true;
                TextBox address = TestEnv.Field<TextBox>(control, "txtIPAddress");

                address.Text = "127.0.0.42";
                Assert.Empty(Dialogs.Capture(control.ValidateIPAddress));
                Assert.Equal("127.0.0.42", control.ipAddress);

                // Each address breaks the rule in a different way: an octet of 300, a last octet
                // of 255, only three parts, and letters. Each one must give exactly one
                // parse-error dialog and leave ipAddress empty.
                foreach (string wrong in new[] { "300.1.1.1", "10.0.0.255", "1.2.3", "a.b.c.d" })
                {
                    address.Text = wrong;
                    Assert.Single(Dialogs.Capture(control.ValidateIPAddress), m => m.StartsWith("Parse error: No correct IP address"));
                    Assert.Equal("", control.ipAddress);
                }
            }
        }

        [Fact]
        public void CtrlTDownloadsTheTestFileTenTimesFromTheFtpServer()
        {
            // Deleted first, so the final comparison checks a file written by this run.
            File.Delete("ftpTestFile");
            using (GARRALIA270UserControl control = new GARRALIA270UserControl("127.0.0.9", null))
            {
                // ProcessDialogKey is not public, so it is called through reflection to deliver
                // the key combination as the form would.
                MethodInfo processDialogKey = typeof(GARRALIA270UserControl).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic);
                processDialogKey.Invoke(control, new object[] { Keys.Control | Keys.T });

                Assert.StartsWith("10 of 10 successful transfers (", control.lbl_UpdateStatus.Text);
            }
            // Closes the log viewer windows, found by a title that starts with the Log folder's
            // path, so they do not stay open after the test.
            foreach (Form viewer in Application.OpenForms.Cast<Form>().Where(f => f.Text.StartsWith(Path.Combine(TestEnv.DataFolder, "Log"))).ToList())
            {
                viewer.Close();
            }
            Assert.Equal(File.ReadAllBytes(Path.Combine(UpdateDeviceTests.FtpRoot, "GARRALIA270Firmware", "Issue4", "garralia270app.r728")), File.ReadAllBytes("ftpTestFile"));
        }
    }
}
