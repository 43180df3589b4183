/*
 * Saves proxy and option settings through the default-settings form, then reopens the form to see
 * them loaded again. Two consumers are then checked: an FTP download routed to the saved proxy
 * fails, and the device screen's update button picks up the forced update. The proxy and options
 * are reset at the end so the tests that follow see the defaults.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinEditors;
using MelviVik.SystemConfig;
using MelviVik.TALLALIN;
using Xunit;

namespace MelviVik.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackAndForceUpdateReachesTheDeviceUpdate()
        {
            // The recursive delete removes XML files from earlier runs, so everything read below
            // comes only from this save.
            Directory.Delete(TestEnv.DataFolder, true); // saving creates the folder

            using (frmDefaultSettings form = new frmDefaultSettings())
            {
                form.Show();
                TestEnv.Field<UltraCheckEditor>(form, "ucApplyProxySettings").Checked = true;
                TestEnv.Field<UltraTextEditor>(form, "txtAddress").Text = "127.0.0.1";
                TestEnv.Field<UltraNumericEditor>(form, "txtPort").Text = "3128";
                TestEnv.Field<CheckBox>(form, "chkForceUpdate").Checked = true;
                Assert.Equal('*', TestEnv.Field<UltraTextEditor>(form, "txtPassword").PasswordChar);
                TestEnv.Field<Infragistics.Win.Misc.UltraButton>(form, "btnSave").PerformClick();
            }
            Assert.Contains("<Port>3128</Port>", File.ReadAllText(Path.Combine(TestEnv.DataFolder, "ProxyConfig.xml")));
            Assert.Contains("<ForceUpdate>true</ForceUpdate>", File.ReadAllText(Path.Combine(TestEnv.DataFolder, "OptionsConfig.xml")));

            // A new form instance has to read the values back from the saved files, not from the
            // closed form.
            using (frmDefaultSettings form = new frmDefaultSettings())
            {
                form.Show();
                Assert.True(TestEnv.Field<UltraCheckEditor>(form, "ucApplyProxySettings").Checked);
                Assert.Equal("127.0.0.1", TestEnv.Field<UltraTextEditor>(form, "txtAddress").Text);
                Assert.Equal("3128", TestEnv.Field<UltraNumericEditor>(form, "txtPort").Text);
                Assert.True(TestEnv.Field<CheckBox>(form, "chkForceUpdate").Checked);
            }

            // FTP downloads go through the saved proxy, which does not answer here
            FtpConnection ftp = new FtpConnection(value => { }, (min, max, value) => { });
            ftp.SetupFTPParameters(Properties.Settings.Default.FtpTest_Host, "<FTP_USER>", "<FTP_PASSWORD>");
            // xUnit's Assert.Throws passes only for exactly System.Exception, not for a subclass
            // of it.
            Assert.Throws<Exception>(() => ftp.DownloadFile("GARRALIA270Firmware/Issue4", Path.Combine(TestEnv.DataFolder, "proxied"), "garralia270app.r728"));
            // Saving a default ProxySetting clears the proxy, so downloads in later tests go
            // direct.
            new SysConfigBusinessLogic().SaveProxySetting(new ProxySetting());

            using (GARRALIA270UserControl control = new GARRALIA270UserControl("127.0.0.9", null))
            {
                // The first control of the update panel is taken to be the OnlineMode view.
                OnlineMode online = (OnlineMode)control.UpdatePanel.Controls[0];
                online.Btn_UpdateDevice.PerformClick(); // stops at the licence check, after reading the options

                Assert.True(online.UpdateDb);
                Assert.True(online.ForceUpdateDb);
            }
            new SysConfigBusinessLogic().SaveOptionsSetting(new OptionsSetting()); // later device updates run unforced
        }
    }
}
