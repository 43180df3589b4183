/*
 * Runs the software update screen twice against catalogues written through UpdateDeviceTests. The
 * first run has two PROG entries and expects the higher version's setup to be downloaded with a
 * full progress bar. The second has only the lower version and expects a no-update message.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MelviVik.Update;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The software update screen against the update-server replacement and the FTP stand-in.
    /// </summary>
    public class SoftwareUpdateTests
    {
        [Fact]
        public void UpdateDownloadsTheNewerSetupOrSaysThereIsNone()
        {
            // Distinct, larger content than the other entry's ten zero bytes, so the saved file
            // shows which entry was fetched.
            byte[] setup = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 300).Select(i => "setup line " + i + "\n")));
            UpdateDeviceTests.Catalogue(UpdateDeviceTests.Image(301, "UPDATE", "PROG", 10100, "MelviVikSetup.msi", setup),
                                        UpdateDeviceTests.Image(302, "UPDATE", "PROG", 10000, "MelviVikSetup.msi", new byte[10]));

            UpdateForm form = UpdateForm.GetInstance();
            form.Show();
            string[] shown = Dialogs.Capture(TestEnv.Field<Button>(form, "btn_Update").PerformClick).ToArray();

            Assert.Equal(setup, File.ReadAllBytes(Path.Combine(TestEnv.DataFolder, "Update", "MelviVikSetup.msi")));
            // The message box caption is empty, so Capture's record starts with ": ".
            Assert.Contains(": Download Complete, install on exit of the application.", shown);
            ProgressBar progress = TestEnv.Field<ProgressBar>(form, "progressBar");
            Assert.Equal(progress.Maximum, progress.Value);
            Assert.EndsWith("(100%)", TestEnv.Field<Label>(form, "lbl_DownloadStatus").Text);
            TestEnv.Field<Button>(form, "btn_Cancel").PerformClick();

            UpdateDeviceTests.Catalogue(UpdateDeviceTests.Image(303, "UPDATE", "PROG", 10000, "MelviVikSetup.msi", new byte[10]));
            form = UpdateForm.GetInstance();
            form.Show();
            Label status = TestEnv.Field<Label>(form, "lbl_UpdateStatus");

            // With version 10000 alone in the catalogue nothing counts as newer, so the same
            // button now only reports that there is no update.
            Assert.Equal(new[] { ": No updates available at this time" }, Dialogs.Capture(TestEnv.Field<Button>(form, "btn_Update").PerformClick));
            Assert.Equal("No updates available.", status.Text);
        }
    }
}
