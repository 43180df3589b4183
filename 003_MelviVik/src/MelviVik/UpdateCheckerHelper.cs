/*
 * Two helpers for the update flow: a network-availability check that chooses between local and
 * Extranet images, and a delayed progress-bar reset.
 */
using System.Net.NetworkInformation;
using MelviVik.TALLALIN;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        private bool TestNetworkConnection()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Clear the progress bar after 2 seconds
        /// </summary>
        private void SetProgressBar()
        {
            System.Threading.Thread.Sleep(2000);
            ChangeProgressBar("", 0);
            online = null;
        }
    }
}
