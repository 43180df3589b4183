/*
 * Flashes checker firmware from a .bin image. UpdateFirmwareFile picks an image from a local
 * folder, and UpdateFirmwareFileFromExtranet takes a downloaded file path. Both pull the x.y.z
 * version from the file name, let CheckVersion compare it with m_firmware, and pass the result to
 * UpdateFirmwareInDevice. That method reopens the saved port, flashes, then rereads the device's
 * stored data and writes it back in the non-old layout. Exceptions are turned into a false result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;

using MelviVik.TALLALIN;
using MelviVik.Properties;

namespace MelviVik
{
    #region Update Methods
    public partial class UpdateChecker
    {
        #region Firmware Update Methods
        // called for Normal_Update_Process (Scan Process Stage)
        private bool UpdateFirmwareFile(string updateImageLocalPath, bool success, bool forceUpdate)
        {
            try
            {
                var checkerFilePrefix = "checker-";
                ChangeProgressBar("Update in progress... Please wait!", 8);

                // Only files named checker-*.bin are candidates.
                var filePaths = Directory.GetFiles(updateImageLocalPath, checkerFilePrefix + "*.bin");

                if (filePaths != null && filePaths.Length > 0)
                {
                    int index = 0;
                    int lastFileParDir = 0;
                    // Picks the longest path, taking the later one on ties, so checker-1.2.10.bin
                    // wins over checker-1.2.9.bin; names of equal length keep the last one
                    // GetFiles returned.
                    for (int i = 1; i < filePaths.Length; i++)
                        if (filePaths[i].Length >= filePaths[index].Length)
                            index = i;

                    // Cuts from the last separator followed by checker-, so digits in folder names
                    // never reach the regex; for a file checker-4.2.520.bin the match is 4.2.520.
                    lastFileParDir = filePaths[index].LastIndexOf(Path.DirectorySeparatorChar + checkerFilePrefix);
                    string fileChecker = filePaths[index].Substring(lastFileParDir);
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(fileChecker, @"\d+\.\d+\.\d+");

                    bool UpdateAvailable = CheckVersion(match.Value, m_firmware, forceUpdate);
                    success = UpdateFirmwareInDevice(UpdateAvailable, success, filePaths[index]);
                }
                else
                {
                    // No firmware found!
                }
            }
            catch (Exception)
            {
                success = false;
            }

            // With no matching file, the success value passed in is returned unchanged.
            return success;
        }

        // called for Update_ExtServer_Process (Download Firmware Image)
        private bool UpdateFirmwareFileFromExtranet(string updateImageLocalPath, bool success, bool forceUpdate)
        {
            try
            {
                var checkerFilePrefix = "checker-";

                if (updateImageLocalPath != string.Empty)
                {
                    ChangeProgressBar("Update in progress... Please wait!", 11);
                    // If the path has no separator followed by checker-, LastIndexOf gives -1,
                    // Substring throws, and the catch returns false.
                    int lastFileParDir = updateImageLocalPath.LastIndexOf(Path.DirectorySeparatorChar + checkerFilePrefix);
                    string fileChecker = updateImageLocalPath.Substring(lastFileParDir);
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(fileChecker, @"\d+\.\d+\.\d+");

                    bool UpdateAvailable = CheckVersion(match.Value, m_firmware, forceUpdate);
                    success = UpdateFirmwareInDevice(UpdateAvailable, success, updateImageLocalPath);
                }
                else
                {
                    // No firmware available on Extranet!
                }
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns true when forceUpdate is set or the image version is higher, compared part by
        /// part as numbers: 4.2.520 beats 4.2.512, and 1.2.10 beats 1.2.9. An empty version from a
        /// failed match returns false even when forcing, and versions that fail to parse also give
        /// false.
        /// </summary>
        private bool CheckVersion(string strVersion, string currVersion, bool forceUpdate)
        {
            bool UpdateAvailable = false;
            try
            {
                if (strVersion.Length > 0)
                {
                    ChangeProgressBar("Update in progress... Please wait!", 8);

                    try
                    {
                        Version imageVersion = new Version(strVersion);
                        Version curVersion = new Version(currVersion.Contains(".") ? currVersion : currVersion + ".0"); // "0" (unknown) is 0.0

                        UpdateAvailable = forceUpdate || imageVersion > curVersion;
                    }
                    catch (OverflowException)
                    {
                        Console.WriteLine("The value is outside the range of the Int32 type.");
                        UpdateAvailable = false;
                    }
                    catch (FormatException e)
                    {
                        Console.WriteLine(e.Message);
                        UpdateAvailable = false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return UpdateAvailable;
        }

        /// <summary>
        /// Opens the saved port and flashes fileName, moving progress through 14 and 17 and ending
        /// at 100. When updateAvailable is false it only reports up to date and keeps the passed
        /// success; a port that fails to open or a failed flash gives false.
        /// </summary>
        private bool UpdateFirmwareInDevice(bool updateAvailable, bool success, string fileName)
        {
            try
            {
                if (updateAvailable)
                {
                    Console.WriteLine("New firmware version is available");
                    Console.WriteLine("Update in progress... Please wait!");
                    ChangeProgressBar("Update in progress... Please wait!", 14);
                    Application.DoEvents();

                    if (OpenCheckerPort(Settings.Default.Input_CheckerCOMPort_DefaultValue))
                    {
                        ChangeProgressBar("Update in progress... Please wait!", 17);
                        valueProgressbar = 17;
                        // Update receives the current progress value and this instance.
                        if (m_checkerCommunication.Update(fileName, m_oldFirmware, valueProgressbar, this) == false)
                        {
                            Console.WriteLine("Update failed");
                            Application.DoEvents();
                            success = false;
                            ChangeProgressBar("Update failed", 100);
                        }
                        else
                        {
                            Application.DoEvents();
                            // The post-increment shows the current value, then advances it by one
                            // for the next step.
                            ChangeProgressBar("Update in progress... Please wait!", valueProgressbar++);
                            System.Threading.Thread.Sleep(5000);

                            // Rewrites the stored numbers in the non-old layout and leaves
                            // m_oldFirmware cleared for later operations.
                            ReadWriteDataChecker(ref valueProgressbar);

                            success = true; // true means not have problems during the flash process

                            m_checkerCommunication.Enable_Debug();
                            ChangeProgressBar("Update in progress... Please wait!", valueProgressbar++);
                            System.Threading.Thread.Sleep(200);

                            Console.WriteLine("Firmware updated \nDevice waiting...");

                            ChangeProgressBar("Firmware updated", 100);
                        }
                    }
                    else
                    {
                        success = false;
                        Console.WriteLine("Unable to open Checker COM port, test aborted");
                    }
                }
                else
                {
                    ChangeProgressBar("Firmware is up to date", 100);
                    Console.WriteLine("Firmware is up to date");
                }
            }
            catch (Exception)
            {
                success = false;
                ChangeProgressBar("Update failed", 100);
            }

            return success;
        }

        /// <summary>
        /// Opens portName at 9600 baud, where an OpenPort result of 0 means opened. Debug mode is
        /// enabled and the external EEPROM disabled with 200 ms pauses. The result is true only if
        /// the communication object ended up on the requested port name.
        /// </summary>
        private bool OpenCheckerPort(string portName)
        {
            bool result = false;
            try
            {
                if (m_checkerCommunication.OpenPort(portName, 9600) == 0)
                {
                    result = true;
                    m_checkerCommunication.Enable_Debug();
                    Thread.Sleep(200);

                    m_checkerCommunication.Disable_EXT_EEPROM();
                    Thread.Sleep(200);
                    result = m_checkerCommunication.PortNameRS232 == portName;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Reads device, PCB, batch and calibration values in the layout chosen by m_oldFirmware,
        /// then writes the same values back.
        /// </summary>
        private void ReadWriteDataChecker(ref int valueProgressBar, OnlineMode online = null)
        {
            // an exception here reaches UpdateFirmwareInDevice, which reports the update as failed
            Int64 devNo = 0;
            Int32 pcbNo = 0;
            Int32 batchNo = 0;
            Int32 year = 0;
            Int32 month = 0;
            byte checkerType = 0;
            int calibYear = 0, calibMonth = 0, calibDay = 0;

            ChangeProgressBar("Update in progress... Please wait!", valueProgressBar++);
            m_checkerCommunication.ReadAllData(ref devNo, ref pcbNo, ref batchNo,
                                                ref year, ref month, ref checkerType,
                                                ref calibYear, ref calibMonth, ref calibDay,
                                                m_oldFirmware);
            // Cleared between the read and the write so the write uses the non-old layout; the
            // flag stays false afterwards for this instance.
            m_oldFirmware = false;
            ChangeProgressBar("Update in progress... Please wait!", valueProgressBar++);
            m_checkerCommunication.WriteAllData(devNo, pcbNo, batchNo,
                                                year, month, checkerType, m_oldFirmware,
                                                calibYear, calibMonth, calibDay);
        }
        #endregion
    }
	#endregion
}
