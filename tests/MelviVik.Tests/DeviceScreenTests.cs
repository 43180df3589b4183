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

                foreach (string wrong in new[] { "300.1.1.1", "10.0.0.255", "1.2.3", "a.b.c.d" })
                {
                    address.Text = wrong;
                    Assert.Single(Dialogs.Capture(control.ValidateIPAddress), m => m.StartsWith("Parse error: No correct IP address"));
                    Assert.Equal("", control.ipAddress);
                }
            }
        }
    }
}
