using System.IO;
using System.Windows.Forms;
using MelviVik.Business;
using MelviVik.License;
using Xunit;

namespace MelviVik.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            Directory.CreateDirectory(TestEnv.DataFolder);
        }

        [Fact]
        public void LicenceCheckRefusesALicenceFileThatDoesNotMatchThisMachine()
        {
            File.WriteAllText(Path.Combine(TestEnv.DataFolder, "license.xml"),
                "<UltraWaveAnalysisConfiguration><LicenseParameters><Serial>123456789</Serial><HardwareCode>987654321</HardwareCode>" +
                "<Username>u</Username><Company>c</Company></LicenseParameters>" +
                "<UpdateLicenseParameters><UpdateLicense>111111111</UpdateLicense></UpdateLicenseParameters></UltraWaveAnalysisConfiguration>");

            LicenseLogic licence = new LicenseLogic();

            Assert.False(licence.CheckActiveLicence());
            Assert.False(licence.CheckForValidLicence());
        }

        [Fact]
        public void LicenceFormRefusesIncompleteEntriesAndAWrongLicenceNumber()
        {
            using (LicenceForm form = new LicenceForm())
            {
                form.Show();
                TextBox serial = TestEnv.Field<TextBox>(form, "txtSerialNr");
                Button generate = TestEnv.Field<Button>(form, "btn_GenerateHWC");
                TextBox licenceNr = TestEnv.Field<TextBox>(form, "txtLicenceNr");
                Button ok = TestEnv.Field<Button>(form, "btn_OK");

                serial.Text = "12345678";
                Assert.False(generate.Enabled);
                serial.Text = "123456789";
                Assert.True(generate.Enabled);
                Assert.Contains(Dialogs.Capture(() => generate.PerformClick()), m => m.Contains("Could not generate hardware code"));

                licenceNr.Text = "123456789";
                Assert.True(ok.Enabled);
                Assert.Equal(new[] { "Empty Company Name: No valid company name." }, Dialogs.Capture(() => ok.PerformClick()));

                TestEnv.Field<TextBox>(form, "txtCompany").Text = "GARRALIA";
                Assert.Equal(new[] { "Empty User Name: No valid user name." }, Dialogs.Capture(() => ok.PerformClick()));

                TestEnv.Field<TextBox>(form, "txtUsername").Text = "tester";
                Assert.Equal(new[] { "Error: Invalid license" }, Dialogs.Capture(() => ok.PerformClick()));
                Assert.False(File.Exists(Path.Combine(TestEnv.DataFolder, "license.xml")) && File.ReadAllText(Path.Combine(TestEnv.DataFolder, "license.xml")).Contains("tester"));
            }
        }
    }
}
