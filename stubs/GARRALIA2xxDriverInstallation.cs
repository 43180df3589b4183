// Plain stand-in for GARRALIA2xxDriverInstallation, the maker's panel that checks the Windows USB
// driver of the device. On this machine no driver is needed: the panel only shows the status
// label that the device screen writes to.
using System.Drawing;
using System.Windows.Forms;

namespace GARRALIA2xxDriverInstallation.Translation
{
    public static class Labels
    {
        public static string DriverAndDeviceReady = "Driver and device ready.";
        public static string DriverAndDeviceSearching = "Searching for driver and device...";
        public static string ComPortSearching = "Searching COM ports...";
        public static string DeviceNotFound = "No device found.";
    }
}

namespace GARRALIA2xxDriverInstallation.UIControls
{
    public class GARRALIA2xxDriverCheckPanel : UserControl
    {
        private readonly Panel m_pnlImgRetry = new Panel();
        private readonly PictureBox m_imgRetry = new PictureBox();

        public Label _LblGARRALIA2xxDriverTestStatus = new Label();

        public GARRALIA2xxDriverCheckPanel()
        {
            _LblGARRALIA2xxDriverTestStatus.Location = new Point(8, 8);
            _LblGARRALIA2xxDriverTestStatus.AutoSize = true;
            m_pnlImgRetry.Controls.Add(m_imgRetry);
            Controls.Add(_LblGARRALIA2xxDriverTestStatus);
            Controls.Add(m_pnlImgRetry);
        }

        public Control GetPnlImgGARRALIA2xxDriverTestRetry()
        {
            return m_pnlImgRetry;
        }

        public Control GetImgGARRALIA2xxDriverTestRetry()
        {
            return m_imgRetry;
        }

        public void refresh_GARRALIA2xxDriverCheckPanel()
        {
            _LblGARRALIA2xxDriverTestStatus.Text = Translation.Labels.DriverAndDeviceReady;
        }
    }
}
