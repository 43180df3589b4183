using System.Net.NetworkInformation;
using MelviVik.TALLALIN;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        private bool TestNetworkConnection()
        {
            var IsConnectedToNetwork = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();       
            return IsConnectedToNetwork;
        }

        /// <summary>
        /// Clear the progress bar after 2 seconds
        /// </summary>
        private void SetProgressBar()
        {
            System.Threading.Thread.Sleep(CURRENT_CENTURY);
            ChangeProgressBar("", 00);
            online = null;
        }
    }
}
