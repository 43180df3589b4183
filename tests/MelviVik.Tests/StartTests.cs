/*
 * Checks that the licence logic and the licence form refuse licences that do not fit, that the
 * licence XML keeps special characters, and the texts shown in the About box. The constructor
 * makes sure the data folder exists, because the tests write license.xml into it.
 */
using System.IO;
using System.Windows.Forms;
using MelviVik.Business;
using MelviVik.License;
using MelviVik.XML;
using Xunit;

namespace MelviVik.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            // xUnit builds a new instance for each test, so the folder is created again before
            // every test, even after another test has deleted it.
            Directory.CreateDirectory(TestEnv.DataFolder);
        }

        [Fact]
        public void LicenceCheckRefusesALicenceFileThatDoesNotMatchThisMachine()
        {
            // A fixed serial, hardware code and update licence that the test expects not to match
            // this machine.
            File.WriteAllText(Path.Combine(TestEnv.DataFolder, "license.xml"),
                "<UltraWaveAnalysisConfiguration><LicenseParameters><Serial>123456789</Serial><HardwareCode>987654321</HardwareCode>" +
                "<Username>u</Username><Company>c</Company></LicenseParameters>" +
                "<UpdateLicenseParameters><UpdateLicense>111111111</UpdateLicense></UpdateLicenseParameters></UltraWaveAnalysisConfiguration>");

            LicenseLogic licence = new LicenseLogic();

            Assert.False(licence.CheckActiveLicence());
            // Both the active-licence check and the validity check must refuse the file.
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

                // Eight digits keep the hardware-code button disabled, and the ninth digit enables
                // it.
                serial.Text = "12345678";
                Assert.False(generate.Enabled);
                serial.Text = "123456789";
                Assert.True(generate.Enabled);
                // Generating a hardware code fails in this environment; the test only checks that
                // a message says so.
                Assert.Contains(Dialogs.Capture(() => generate.PerformClick()), m => m.Contains("Could not generate hardware code"));

                licenceNr.Text = "123456789";
                Assert.True(ok.Enabled);
                // Company is checked first, then user name, then the licence number, so each click
                // reports only the first missing item.
                Assert.Equal(new[] { "Empty Company Name: No valid company name." }, Dialogs.Capture(() => ok.PerformClick()));

                TestEnv.Field<TextBox>(form, "txtCompany").Text = "GARRALIA";
                Assert.Equal(new[] { "Empty User Name: No valid user name." }, Dialogs.Capture(() => ok.PerformClick()));

                TestEnv.Field<TextBox>(form, "txtUsername").Text = "tester";
                Assert.Equal(new[] { "Error: Invalid license" }, Dialogs.Capture(() => ok.PerformClick()));
                // A refused licence must not be stored: either no license.xml exists or it does
                // not contain the entered user name.
                Assert.False(File.Exists(Path.Combine(TestEnv.DataFolder, "license.xml")) && File.ReadAllText(Path.Combine(TestEnv.DataFolder, "license.xml")).Contains("tester"));
            }
        }

        [Fact]
        public void LicenceFileKeepsCompanyAndUserNamesAsTyped()
        {
            XMLLicenseInfo file = new XMLLicenseInfo();
            file.OpenDocument();
            // Ampersands and angle brackets check that writing escapes them and loading restores
            // them unchanged.
            file.StoreLicenceParameters(new LicenseInfo { p_Company = "Smith & Sons <GmbH>", p_Username = "R&D", p_SerialNr = "123456789", p_HardwareCode = "987654321" });

            LicenseInfo loaded = new LicenseInfo();
            file = new XMLLicenseInfo();
            file.OpenDocument();
            file.LoadLicenceParameters(ref loaded);
            // The file is deleted before the assertion, so even a failing test leaves no licence
            // behind for other tests.
            File.Delete(Path.Combine(TestEnv.DataFolder, "license.xml"));

            Assert.Equal(new[] { "Smith & Sons <GmbH>", "R&D" }, new[] { loaded.p_Company, loaded.p_Username });
        }

        [Fact]
        public void AboutBoxShowsTheProgramsAssemblyInformation()
        {
            string[] shown = null;
            using (Form owner = new Form())
            using (frmAbout about = new frmAbout())
            {
                // as MainForm's Help > About does
                about.Shown += (s, e) =>
                {
                    // Shown fires once the modal dialog is on screen; the texts are copied there
                    // and the dialog is closed, which lets ShowDialog return.
                    shown = new[] { about.Text, TestEnv.Field<Label>(about, "labelProductName").Text, TestEnv.Field<Label>(about, "labelVersion").Text,
                        TestEnv.Field<Label>(about, "labelCopyright").Text, TestEnv.Field<Label>(about, "labelCompanyName").Text,
                        TestEnv.Field<TextBox>(about, "textBoxDescription").Text };
                    about.Close();
                };
                // The owner is shown first so the dialog opens over a visible owner, as it does
                // from the main form.
                owner.Show();
                about.ShowDialog(owner);
            }

            Assert.Equal(new[] { "About MelviVik", "MelviVik", "Version 1.0.0.0", "Copyright \u00a9 GARRALIA", "GARRALIA",
                "Updates GARRALIA devices and CHECKERs with the images of the GARRALIA update server." }, shown);
        }
    }
}
