using System.Windows.Forms;

namespace MelviVik.TALLALIN
{
    /// <summary>
    /// The panel the device screen shows when its (hidden) Offline option is chosen.
    /// Only what the device screen sets on it: the offline update itself is not part of this program.
    /// </summary>
    public class OfflineMode : UserControl
    {
        private GARRALIA270UserControl main;

        public OfflineMode(GARRALIA270UserControl main)
        {
            this.main = main;
        }

        public DelegateUpdateStatus p_DelegateUpdateStatus { get; set; }
        public DelegateUpdateProgressBar p_DelegateUpdateProgressBar { get; set; }
        public DelegateSetupProgressBar p_DelegateSetupProgressBar { get; set; }
    }
}
