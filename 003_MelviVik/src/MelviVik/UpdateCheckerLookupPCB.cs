/*
 * Looks up the checker's PCB and device records on the GARRALIA Extranet after CheckerFindPortCom
 * has filled m_deviceInfo. Each lookup clears its registered flag and treats a non-OK status or an
 * unexpected first object as an error. Errors are logged instead of thrown, so a flag is true only
 * when the response was used. LookupDeviceInfo also copies the Extranet's device type, company,
 * comment and order numbers into m_deviceInfo and the display strings, and writes the device type
 * back to the device.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using GARRALIA.SharedClasses;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        #region Lookup Methods

        /// <summary>
        /// Registration means the Extranet returned an EquipmentInfo as the first object for this
        /// PCB serial ID; an empty object list or another type throws inside and leaves
        /// m_pcbRegistred false.
        /// </summary>
        private void LookupPCBInfo()
        {
            m_pcbRegistred = false;
            try
            {
                var extranetResponse = m_Extranet.LookupPcb(m_deviceInfo.p_PcbSerialId);

                // A non-OK status jumps to the outer catch, which prints only a fixed line.
                if (extranetResponse.status != GARRALIA.SharedClasses.ExtranetResponse.Status.OK)
                    throw new Exception("Unexpected error at GARRALIA Extranet request: " +
                                        extranetResponse.message + ". Action log: " +
                                        string.Join(".. ", extranetResponse.actions.ToArray()));

                //Extract checker info
                try
                {
                    var pcbInfo = new GARRALIA.SharedClasses.EquipmentInfo();
                    pcbInfo = (GARRALIA.SharedClasses.EquipmentInfo)extranetResponse.objects[0];

                    Console.WriteLine(string.Join(".. ", extranetResponse.actions.ToArray()));
                    Console.WriteLine("Retrieving PCB Serial ID: " + pcbInfo.PcbSerialId + " on the Extranet.");

                    m_pcbRegistred = true;

                    Console.WriteLine("PCB info retrieved from GARRALIA Extranet");
                }
                catch (Exception ex)
                {
                    throw new Exception("Unexpected error at GARRALIA Extranet response: " +
                                        ex.Message + ". Action log: " +
                                        string.Join(".. ", extranetResponse.actions.ToArray()));
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Problem detected while looking up device info on GARRALIA Extranet: ");
            }
        }

        /// <summary>
        /// A negative _deviceId, the default, looks the device up by the device number read from
        /// the device plus its PCB serial ID; any other value looks it up by that ID alone.
        /// </summary>
        private void LookupDeviceInfo(int _deviceId = -1)
        {
            var isFactoryNull = false;

            m_deviceRegistred = false;

            try
            {
                //Get the Checker device info from the Extranet
                if (_deviceId < 0)
                {
                    m_deviceInfoExtranetResponse = m_Extranet.LookupDevice(m_deviceInfo.p_DeviceNr, m_deviceInfo.p_PcbSerialId);
                }
                else
                {
                    m_deviceInfoExtranetResponse = m_Extranet.LookupDevice(_deviceId);
                }

                if (m_deviceInfoExtranetResponse.status != GARRALIA.SharedClasses.ExtranetResponse.Status.OK)
                    throw new Exception("Unexpected error at GARRALIA Extranet request: " +
                                        m_deviceInfoExtranetResponse.message + ". Action log: " +
                                        string.Join(".. ", m_deviceInfoExtranetResponse.actions.ToArray()));

                if (m_devInfoExtranet == null)
                    m_devInfoExtranet = new GARRALIA.SharedClasses.GARRALIADeviceInfo();

                // The first response object replaces m_devInfoExtranet; an object of another type
                // throws an InvalidCastException to the outer catch.
                m_devInfoExtranet = (GARRALIA.SharedClasses.GARRALIADeviceInfo)m_deviceInfoExtranetResponse.objects[0];

                Console.WriteLine(string.Join(".. ", m_deviceInfoExtranetResponse.actions.ToArray()));
                Console.WriteLine("Retrieving Device info with Serial ID : " + m_devInfoExtranet.p_PcbSerialId +
                                   ", Equipment No : " + m_devInfoExtranet.p_EquipmentNr + " on the Extranet");


                try
                {
                    m_deviceInfo.p_DeviceType = m_devInfoExtranet.p_DeviceType;
                    m_deviceInfo.p_ExtranetAssignedCompanyId = m_devInfoExtranet.p_ExtranetAssignedCompanyId;
                    m_deviceInfo.p_DeviceComment = m_devInfoExtranet.p_DeviceComment;
                    m_deviceInfo.p_DevicePoNo = m_devInfoExtranet.p_DevicePoNo;
                    m_deviceInfo.p_DeviceGARRALIAPoNo = m_devInfoExtranet.p_DeviceGARRALIAPoNo;
                    m_deviceInfo.firmwareVersionNo = m_devInfoExtranet.firmwareVersionNo;

                    m_assignedCompanyID = m_deviceInfo.p_ExtranetAssignedCompanyId.ToString();
                    m_deviceComment = m_deviceInfo.p_DeviceComment;
                    m_dealerPoNo = m_deviceInfo.p_DevicePoNo;
                    // An order number of 0 is shown as an empty string.
                    if (m_deviceInfo.p_DeviceGARRALIAPoNo != 0)
                        m_GARRALIAOrderNo = m_deviceInfo.p_DeviceGARRALIAPoNo.ToString();
                    else
                        m_GARRALIAOrderNo = string.Empty;

                    //SetDeviceType
                    if (OpenCheckerPort(m_checkerCommunication.portName))
                    {
                        // The device type is written only when the stored port reopens. The device
                        // still counts as registered when the port does not open, but an error
                        // while writing leaves it unregistered.
                        m_checkerCommunication.WriteDeviceTypeInDevice((byte)m_deviceInfo.p_DeviceType, m_oldFirmware);
                    }

                    m_deviceRegistred = true;

                    Console.WriteLine("Device info retrieved from GARRALIA Extranet");

                    // Check for Dummy Factory Equipment No
                    if (m_devInfoExtranet.p_EquipmentNr == FACTORY_EQUIPMENT_NO)
                        isFactoryNull = true;
                }
                catch (Exception ex)
                {
                    // Wraps any copy or write error with the action log; the outer catch prints
                    // its message.
                    throw new Exception("Unexpected error at GARRALIA Extranet response: " +
                                        ex.Message + ". Action log: " +
                                        string.Join(".. ", m_deviceInfoExtranetResponse.actions.ToArray()));
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Problem detected while looking up device info on GARRALIA Extranet: " + exc.Message);
            }

            // Warns when the Extranet returns the factory placeholder, or the number read from the
            // device is the placeholder or 0, whether or not the lookup succeeded.
            if (isFactoryNull || m_deviceInfo.p_DeviceNr == FACTORY_EQUIPMENT_NO || m_deviceInfo.p_DeviceNr == 0)
                Console.WriteLine("No actions allowed before device has been registered!");
        }
        #endregion
    }
}
