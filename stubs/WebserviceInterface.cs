// Replacement for the maker's update server (the GARRALIA "extranet") and its two clients,
// ExtranetProxy and ExtranetProxyClient, neither of which can be had. Instead of asking the
// server it answers from an update catalogue file, named by the appSettings key
// "ExtranetCatalogue" (relative to the program's folder), computing each answer from the request:
//   <catalogue>
//     <image id="1" software="DEVICE2XX" type="FIRMWARE" version="906" host="127.0.0.1"
//            user="..." password="..." path="images/1" file="garralia270app" />
//     <pcb serial="..." pcbNr="1" issue="5" />
//     <device id="7" equipmentNr="1001" pcbSerial="..." type="GARRALIA270IDVC" companyId="3"
//             comment="" poNo="" garraliaPoNo="0" firmwareVersion="125" />
//   </catalogue>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;

namespace WebserviceInterface
{
    /// <summary>
    /// Client of the update server for the device update and the software self-update.
    /// </summary>
    public class ExtranetProxyClient
    {
        public ExtranetProxyClient(string apiUri, string dbDir)
        {
        }

        public ExtranetProxyClient(string apiUri, string dbDir, string customLicenseFilePath)
        {
        }

        /// <summary>
        /// The device's images that are newer than its versions (all of them when forced).
        /// </summary>
        public UpdateRequestResponse CreateDeviceUpdateRequest(GARRALIADeviceInfo deviceInfo, GARRALIA.SharedClasses.Enums.Environment environment, bool force)
        {
            HardwareUpdateRequest request = new HardwareUpdateRequest();
            request.deviceInfo = deviceInfo;
            UpdateRequestResponse response = Catalogue.Images(request, deviceInfo.softwareCode, image => force || image.version > Catalogue.DeviceVersion(deviceInfo, image.imageType));
            response.pcbIssue = deviceInfo.p_PcbIssue;
            response.friendlyMessage = response.updateImages.Count > 0
                ? response.updateImages.Count + " update image(s) available for device " + deviceInfo.p_DeviceNr + "."
                : "Device " + deviceInfo.p_DeviceNr + " is up to date.";
            return response;
        }

        /// <summary>
        /// The newest software image that is newer than the running program.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateRequestResponse CreateSoftwareUpdateRequest(GARRALIA.SharedClasses.Enums.Environment environment)
        {
            Version running = Assembly.GetCallingAssembly().GetName().Version;
            SoftwareUpdateRequest request = new SoftwareUpdateRequest();
            request.requestingSoftwareInfo.softwareCode = SoftwareCode.UPDATE;
            request.requestingSoftwareInfo.versionNo = running.Major * 10000 + running.Minor * 100 + running.Build;
            UpdateRequestResponse response = Catalogue.Images(request, SoftwareCode.UPDATE, image => image.version > request.requestingSoftwareInfo.versionNo);
            response.updateImages.Sort((a, b) => b.version.CompareTo(a.version));
            if (response.updateImages.Count > 1)
            {
                response.updateImages.RemoveRange(1, response.updateImages.Count - 1);
            }
            return response;
        }
    }

    /// <summary>
    /// Client of the update server for the CHECKER: PCB and device look-up, firmware update request.
    /// </summary>
    public class ExtranetProxy
    {
        public ExtranetProxy(string apiUri, string dbDir, string appName, bool debugTrace)
        {
        }

        public ExtranetResponse CreateUpdateRequest(HardwareUpdateRequest request)
        {
            ExtranetResponse response = new ExtranetResponse();
            response.objects.Add(Catalogue.Images(request, request.requestingSoftwareInfo.softwareCode, image => image.version > request.deviceInfo.firmwareVersionNo));
            response.actions.Add("Update request for device " + request.deviceInfo.p_DeviceNr);
            return response;
        }

        public ExtranetResponse LookupPcb(string pcbSerialId)
        {
            XmlElement pcb = Catalogue.Find("pcb", "serial", pcbSerialId);
            ExtranetResponse response = Catalogue.Answer(pcb, "PCB " + pcbSerialId);
            if (pcb != null)
            {
                EquipmentInfo info = new EquipmentInfo();
                info.PcbSerialId = pcbSerialId;
                info.PcbNr = Catalogue.Int(pcb, "pcbNr");
                info.PcbIssue = Catalogue.Int(pcb, "issue");
                response.objects.Add(info);
            }
            return response;
        }

        public ExtranetResponse LookupDevice(long equipmentNr, string pcbSerialId)
        {
            XmlElement device = Catalogue.Find("device", "pcbSerial", pcbSerialId);
            if (device != null && Catalogue.Int(device, "equipmentNr") != equipmentNr)
            {
                device = null;
            }
            return DeviceAnswer(device, "Device " + equipmentNr + " with PCB " + pcbSerialId);
        }

        public ExtranetResponse LookupDevice(int deviceId)
        {
            return DeviceAnswer(Catalogue.Find("device", "id", deviceId.ToString()), "Device id " + deviceId);
        }

        private static ExtranetResponse DeviceAnswer(XmlElement device, string what)
        {
            ExtranetResponse response = Catalogue.Answer(device, what);
            if (device != null)
            {
                GARRALIADeviceInfo info = new GARRALIADeviceInfo();
                info.p_ExtranetDeviceId = Catalogue.Int(device, "id");
                info.p_EquipmentNr = Catalogue.Int(device, "equipmentNr");
                info.p_PcbSerialId = device.GetAttribute("pcbSerial");
                info.p_DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), device.GetAttribute("type"));
                info.p_ExtranetAssignedCompanyId = Catalogue.Int(device, "companyId");
                info.p_DeviceComment = device.GetAttribute("comment");
                info.p_DevicePoNo = device.GetAttribute("poNo");
                info.p_DeviceGARRALIAPoNo = Catalogue.Int(device, "garraliaPoNo");
                info.firmwareVersionNo = Catalogue.Int(device, "firmwareVersion");
                response.objects.Add(info);
            }
            return response;
        }
    }

    internal static class Catalogue
    {
        private static XmlDocument Load()
        {
            string file = ConfigurationManager.AppSettings["ExtranetCatalogue"] ?? "update-catalogue.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            return doc;
        }

        internal static XmlElement Find(string name, string attribute, string value)
        {
            foreach (XmlElement element in Load().DocumentElement.SelectNodes(name))
            {
                if (element.GetAttribute(attribute) == value)
                {
                    return element;
                }
            }
            return null;
        }

        internal static int Int(XmlElement element, string attribute)
        {
            string value = element.GetAttribute(attribute);
            return value == "" ? 0 : int.Parse(value);
        }

        internal static ExtranetResponse Answer(XmlElement found, string what)
        {
            ExtranetResponse response = new ExtranetResponse();
            response.status = found != null ? ExtranetResponse.Status.OK : ExtranetResponse.Status.NOK;
            response.message = what + (found != null ? " found." : " not found.");
            response.actions.Add(response.message);
            return response;
        }

        /// <summary>
        /// The catalogue's images for a software code that the filter accepts.
        /// </summary>
        internal static UpdateRequestResponse Images(UpdateRequest request, SoftwareCode software, Predicate<UpdateImage> wanted)
        {
            UpdateRequestResponse response = new UpdateRequestResponse();
            foreach (XmlElement element in Load().DocumentElement.SelectNodes("image"))
            {
                if (element.GetAttribute("software") != software.ToString())
                {
                    continue;
                }
                UpdateImage image = new UpdateImage(request);
                image.id = Int(element, "id");
                image.imageType = element.HasAttribute("type") ? (UpdateImageType)Enum.Parse(typeof(UpdateImageType), element.GetAttribute("type")) : UpdateImageType.FIRMWARE;
                image.version = Int(element, "version");
                image.ftpHost = element.GetAttribute("host");
                image.ftpUserName = element.GetAttribute("user");
                image.ftpPassword = element.GetAttribute("password");
                image.filePath = element.GetAttribute("path");
                image.fileName = element.GetAttribute("file");
                image.updateRequired = true;
                if (wanted(image))
                {
                    response.updateImages.Add(image);
                }
            }
            response.isValid = true;
            response.statusCode = "OK";
            return response;
        }

        /// <summary>
        /// The version the device reports for an image type; 0 where it reports none.
        /// </summary>
        internal static int DeviceVersion(GARRALIADeviceInfo device, UpdateImageType type)
        {
            switch (type)
            {
                case UpdateImageType.FIRMWARE: return device.firmwareVersionNo;
                case UpdateImageType.FPGA: return device.fpgaVersionNo;
                case UpdateImageType.KERNEL: return device.kernelVersionNo;
                case UpdateImageType.WEBSERVICE: return device.webserviceVersionNo;
                case UpdateImageType.UBOOT: return device.ubootVersionNo;
                case UpdateImageType.GARRALIA340_RND: return device.updatePackageVersionNo;
                default: return 0;
            }
        }
    }
}
