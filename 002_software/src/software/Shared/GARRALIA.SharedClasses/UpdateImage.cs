/*
 * Describes one update file and works out where it goes on BAOWAB. targetFileName, tempFileName
 * and targetFilePath each switch on the image type, and fullTargetFilePath combines the path and
 * the name. The FPGA case reads the PCB issue from the owning request, which must then be a
 * HardwareUpdateRequest with device info set. Only id, imageType, version, fileName and
 * updateRequired are left to XML serialization; the local path, FTP settings, request link and
 * derived names are marked XmlIgnore.
 */
using System;
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    public class UpdateImage
    {
        #region local vars

        private int m_id;
        private UpdateImageType m_imageType;
        private int m_version;
        private string m_fileName;
        private string m_filePath;
        private bool m_updateRequired;
        private string m_ftpHost;
        private string m_ftpUserName;
        private string m_ftpPassword;
        private UpdateRequest m_updateRequest;

        #endregion

        #region constructor

        /// <summary>
        /// Sets only the request link; type, version and file data keep their defaults until
        /// assigned through the properties.
        /// </summary>
        public UpdateImage(UpdateRequest _updateRequest)
        {
            m_updateRequest = _updateRequest;
        }

        public UpdateImage(UpdateRequest _updateRequest, UpdateImageType _imageType, int _version, string _fileName, string _filePath)
        {
            m_updateRequest = _updateRequest;
            m_imageType = _imageType;
            m_version = _version;
            m_fileName = _fileName;
            m_filePath = _filePath;
        }

        #endregion

        #region property setter/getter

        // target file name on BAOWAB, usually the same as file name

        [System.Xml.Serialization.XmlIgnore]
        public string targetFileName
        {
            get
            {
                switch (m_imageType)
                {
                    case UpdateImageType.FIRMWARE:
                        return "garralia270app";
                    case UpdateImageType.FPGA:
                        // Casts the request to HardwareUpdateRequest, so any other request type
                        // throws InvalidCastException, and a null request or device info throws
                        // NullReferenceException. Issue 8 gives "tallalin.bit"; issue 9 and above
                        // give "garralia270mk2.bit.new".
                        if(((HardwareUpdateRequest) m_updateRequest).deviceInfo.p_PcbIssue < 9)
                            return "tallalin.bit";
                        else
                            return "garralia270mk2.bit.new";
                    case UpdateImageType.KERNEL:
                        return "uImage";
                    case UpdateImageType.PROG:
                    case UpdateImageType.NetworkInterface:
                        // strip off .extension
                        int posDot = m_fileName.LastIndexOf('.');
                        return posDot < 0 ? m_fileName : m_fileName.Remove(posDot);
                    case UpdateImageType.WEBSERVICE:
                        return "webservice";
                    case UpdateImageType.UBOOT:
                        return "u-boot.bin.new";
                    default:
                        // Types not listed, such as LIB or TAR, use the file name unchanged.
                        return m_fileName;
                }
            }
        }

        // temp file name on BAOWAB, .update gets appended, checksum is checked on .update file

        [System.Xml.Serialization.XmlIgnore]
        public string tempFileName
        {
            get
            {
                switch (m_imageType)
                {
                    case UpdateImageType.FIRMWARE:
                        return "garralia270app.update";
                    case UpdateImageType.FPGA:
                        // Uses the same issue threshold of 9 as targetFileName, so each FPGA temp
                        // name is its target name with ".update" added.
                        if (((HardwareUpdateRequest)m_updateRequest).deviceInfo.p_PcbIssue < 9)
                            return "tallalin.bit.update";
                        else
                            return "garralia270mk2.bit.new.update";
                    case UpdateImageType.KERNEL:
                        return "uImage.update";
                    case UpdateImageType.WEBSERVICE:
                        return "webservice.update";
                    case UpdateImageType.UBOOT:
                        return "u-boot.bin.new.update";
                    // Types not listed here, such as PROG, NetworkInterface or LIB, get exactly
                    // targetFileName with nothing appended, so their temp and target names are
                    // equal.
                    default:
                        return targetFileName;
                }
            }
        }

        // target file path (absolute) on BAOWAB

        [System.Xml.Serialization.XmlIgnore]
        public string targetFilePath
        {
            get
            {
                switch (m_imageType)
                {
                    case UpdateImageType.FIRMWARE:
                    case UpdateImageType.PROG:
                    case UpdateImageType.NetworkInterface:
                        return "/sbin/";
                    case UpdateImageType.KERNEL:
                    case UpdateImageType.FPGA:
                    case UpdateImageType.UBOOT:
                        return "/uboot/";
                    case UpdateImageType.LIB:
                        return "/lib/";
                    case UpdateImageType.WEBSERVICE:
                    case UpdateImageType.TAR:
                    case UpdateImageType.DB:
                    case UpdateImageType.SDTUP:
                    case UpdateImageType.Scripts:
                    case UpdateImageType.EthernetFirmware:
                    case UpdateImageType.GARRALIA340_RND:
                        return "/home/";
                    default:
                        // An image type missing from every case throws here, and so does
                        // fullTargetFilePath, which evaluates this path before the name.
                        throw new Exception("Unhandled image type (" + m_imageType + ") in targetFilePath!");
                }
            }
        }

        public int id { get { return m_id; } set { m_id = value; } }

        [System.Xml.Serialization.XmlElementAttribute()]
        public UpdateImageType imageType { get { return m_imageType; } set { m_imageType = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string imageTypeDisplayName { get { return m_imageType == UpdateImageType.UBOOT ? "boot loader" : m_imageType.ToString().ToLower();}}

        [System.Xml.Serialization.XmlIgnore]
        public string imageDescription { get { return this.imageTypeDisplayName + " " + m_fileName; } }

        public int version { get { return m_version; } set { m_version = value; } }

        public string fileName { get { return m_fileName; } set { m_fileName = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string filePath { get { return m_filePath; } set { m_filePath = value; } }

        public bool updateRequired { get { return m_updateRequired; } set { m_updateRequired = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string ftpHost { get { return m_ftpHost; } set { m_ftpHost = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string ftpUserName { get { return m_ftpUserName; } set { m_ftpUserName = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string ftpPassword { get { return m_ftpPassword; } set { m_ftpPassword = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public string fullTargetFilePath { get { return System.IO.Path.Combine(this.targetFilePath, this.targetFileName); } }

        [System.Xml.Serialization.XmlIgnore]
        public UpdateRequest updateRequest { get { return m_updateRequest; } set { m_updateRequest = value; } }
        
        #endregion
    }
}
