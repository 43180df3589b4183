/*
 * Runs one firmware update for the connected checker. It first pauses the polling loop by setting
 * waitUpdateFinish under m_pollLock. It then checks the DynamicUpdate license and sends a hardware
 * update request to the Extranet. With no network it flashes from the bundled GARRALIAChecker
 * resources folder; otherwise it downloads the images named in the response through OnlineMode and
 * flashes the first one. Whatever happens, controls are re-enabled, a background thread clears the
 * progress bar two seconds later, and polling resumes.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;

using MelviVik.TALLALIN;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        #region Method
        public bool UpdateFirmware(bool forceUpdate = false, OnlineMode online_ = null)
        {
            // Pumps window messages while waiting up to 50 ms at a time for the current poll pass
            // to finish, so a caller on the UI thread stays responsive.
            while (!Monitor.TryEnter(m_pollLock, 50))
                Application.DoEvents();
            waitUpdateFinish = true;
            Monitor.Exit(m_pollLock);

            // A passed OnlineMode replaces the stored one. With none, any earlier one is kept; if
            // that is null, progress calls do nothing.
            if (online_ != null)
                online = online_;

            bool success = true;

            try
            {
                if (online != null)
                {
                    online.EnableControls(false);

                    ChangeProgressBar("", 0);

                    // Check DynamicUpdate software license validity
                    ChangeProgressBar("Checking DynamicUpdate software license", 2);   // 2
                }

                var _cms = new MelviVik.License.LicenseLogic(m_CustomLicenseFilePath);
                _cms.CheckForValidLicence();

                // The update is refused only when there is an OnlineMode that does not ignore
                // invalid licenses and the license is inactive; without an OnlineMode it proceeds.
                if (online != null
                    && online.IgnoreInvalidLicense == false
                    && _cms.CheckActiveLicence() == false)
                {
                    online.p_DelegateUpdateStatus("No valid DynamicUpdate software license! Device will not be updated.");
                }
                else
                {
                    ChangeProgressBar("", 4);   // 4
                    var apiUri = "";
                    var dbDir = "";

                    var extranet = new WebserviceInterface.ExtranetProxy(apiUri, dbDir, APPNAME, true);

                    var request = new GARRALIA.SharedClasses.HardwareUpdateRequest();
                    // Sends the concatenated firmware number computed during the scan, for example
                    // 42512 for 4.2.512.
                    m_deviceInfo.firmwareVersionNo = m_checkerFirmwareVersion;
                    request.deviceInfo = m_deviceInfo;

                    request.requestingSoftwareInfo.softwareCode = GARRALIA.SharedClasses.Enums.SoftwareCode.Checker;
                    request.requestingSoftwareInfo.versionNo = MelviVik.Helpers.General.GetAppVersion();

                    request.updatingSoftwareInfo.softwareCode = GARRALIA.SharedClasses.Enums.SoftwareCode.Checker;
                    request.updatingSoftwareInfo.versionNo = 5;

                    // The request is sent even offline, but its response is only examined on the
                    // network path.
                    var extranetResponse = extranet.CreateUpdateRequest(request);
                    success = true;

                    Application.DoEvents();

                    #region Update with images in Checker update folder
                    if (!TestNetworkConnection())
                    {
                        var updateImageLocalPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "GARRALIAChecker");

                        success = UpdateFirmwareFile(updateImageLocalPath, success, forceUpdate);
                    }
                    #region Update Checker via Network
                    else
                    {
                        // A non-OK response goes to the catch, and the update reports false.
                        if (extranetResponse.status != GARRALIA.SharedClasses.ExtranetResponse.Status.OK)
                            throw new Exception(extranetResponse.message);

                        var updateResponse = (GARRALIA.SharedClasses.UpdateRequestResponse)extranetResponse.objects[0];
                        //Extranet response contains update images
                        if (updateResponse.updateImages.Count != 0)
                        {
                            ChangeProgressBar("Update in progress... Please wait!", 6);
                            var updateFolder = MelviVik.Helpers.General.GetCheckerUpdateFolder();

                            // Without an OnlineMode nothing is downloaded or flashed, and success
                            // stays true.
                            if (online != null)
                            {
                                ChangeProgressBar("Update in progress... Please wait!", 8);
                                MelviVik.TALLALIN.OnlineMode dlu = online;

                                if (dlu.DownloadUpdateImages(updateResponse, updateFolder))
                                {
                                    var downloadedImageFilename = updateResponse.updateImages[0].fileName;
                                    var imagePath = Path.GetFullPath(Path.Combine(updateFolder, downloadedImageFilename));
                                    // Trailing separators are trimmed and one is added back, so
                                    // the prefix test matches whole folder names: with folder Upd,
                                    // an image resolving to Upd2\x.bin fails it.
                                    var baseFolder = Path.GetFullPath(updateFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                    // Only the first image is flashed, and only if its name
                                    // resolves inside the update folder; a name such as ..\x.bin
                                    // is refused with false.
                                    if (imagePath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                                    {
                                        updateFolder = imagePath;
                                        success = UpdateFirmwareFileFromExtranet(updateFolder, success, forceUpdate);
                                    }
                                    else
                                    {
                                        success = false;
                                    }
                                }
                                else
                                {
                                    success = false;
                                }
                            }
                        }
                        else
                        {
                            ChangeProgressBar("Firmware is up to date", 100);
                            Console.WriteLine("Firmware is up to date");
                        }
                    }
                    #endregion
                    #endregion
                }
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (online != null)
                {
                    online.EnableControls(true);
                }
                // Started even when no OnlineMode is set. It nulls online after two seconds, so a
                // later call without one does not reuse it.
                Thread clear = new Thread(SetProgressBar) { IsBackground = true };
                clear.Start();
            }

            // Polling resumes only after the finally block has re-enabled controls.
            waitUpdateFinish = false;
            return success;
        }
		#endregion
    }
}
