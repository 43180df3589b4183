/*
 * Holds identity, PCB and version data for one device and fills it from one of two XML sources.
 * LoadFromDeviceXml reads a local file whose root is DeviceInformation, taking element text for
 * equipment and PCB numbers, serial, PCB issue and the kernel, FPGA, firmware and optional U-Boot
 * versions. LoadFromExtranetXml reads attributes of the device element of an extranet response,
 * writes through the public properties, and adds extranet ids, device type and calibration end.
 * Each loader overwrites only the fields it reads, so calling both merges their data into one
 * instance; the rest come only from the constructor or property setters.
 */
using System;
using System.Xml;
 
using GARRALIA.SharedClasses.Enums;
 
namespace GARRALIA.SharedClasses
{
    #region "GARRALIADeviceInfo"
    /// <summary>
    /// Class for data validation dependent on sonometer devices (TALLALIN-Series)
    /// </summary>
    public class GARRALIADeviceInfo : EquipmentInfo
    {
        #region "private vars"
        private long m_PcbId;
        private string m_PcbSerialId;
        private int m_PcbNr;
        private int m_ExtranetDeviceId;
        private int m_ExtranetAssignedCompanyId;
        /// <summary>
        /// Backs both p_DeviceNr and p_EquipmentNr, so writing through either property changes what
        /// the other returns.
        /// </summary>
        private long m_DeviceNr;
        private DeviceType m_DeviceType;
        private int m_BatchNr;
        private int m_PcbIssue;
        private int m_BatchMonth;
        private int m_BatchYear;
        /// <summary>
        /// Stays DateTime.MinValue on a new instance until an extranet load finds a non-empty
        /// calibration_end or a caller sets it.
        /// </summary>
        private DateTime m_CalibrationDueDate;
        private SoftwareCode m_softwareCode;
        /// <summary>
        /// Version numbers kept as plain integers; the webservice and update package versions are
        /// not filled by either loader and come only through their setters.
        /// </summary>
        private int m_kernelVersionNo;
        private int m_fpgaVersionNo;
        private int m_firmwareVersionNo;
        private int m_webserviceVersionNo;
        private int m_ubootVersionNo;
        private int m_updatePackageVersionNo;
        private string m_DeviceComment;
        private string m_DevicePoNo;
        private long m_DeviceGARRALIAPoNo;
        #endregion "private vars"


        /// <summary>
        /// Constructor
        /// </summary>
        public GARRALIADeviceInfo()
        {
            // Without this the field would hold the enum default 0, UPDATE; a new instance starts
            // as DEVICE2XX (1), and neither loader changes it.
            m_softwareCode = SoftwareCode.DEVICE2XX;
        }

        

        /// <summary>
        /// reads from xml structure from Device XML structure
        /// </summary>
        /// <param name="_docPath">the path to the xml file</param>
        /// <returns>if ok</returns>
        /// 
        public bool LoadFromDeviceXml(string _docPath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver the document does not fetch external DTDs or entities referenced by
            // the file while loading.
            doc.XmlResolver = null;
            doc.Load(_docPath);

            // Every child read below except UBootVersion must exist: a missing node makes
            // SelectSingleNode return null and the InnerText access throw NullReferenceException,
            // and non-numeric text makes Convert.ToInt32 throw FormatException.
            XmlNode _dataNode = doc.SelectSingleNode("/DeviceInformation");
            // EqNr is parsed as a 32-bit number and widened into the long field, so a value above
            // 2147483647 throws OverflowException.
            m_DeviceNr = Convert.ToInt32(_dataNode.SelectSingleNode("EqNr").InnerText);
            m_PcbNr = Convert.ToInt32(_dataNode.SelectSingleNode("PcbNr").InnerText);
            m_PcbSerialId = _dataNode.SelectSingleNode("SerialNr").InnerText;
            m_PcbIssue = Convert.ToInt32(_dataNode.SelectSingleNode("PcbIssue").InnerText);
            m_kernelVersionNo = Convert.ToInt32(_dataNode.SelectSingleNode("KernelVersion").InnerText);
            m_fpgaVersionNo = Convert.ToInt32(_dataNode.SelectSingleNode("FpgaVersion").InnerText);
            m_firmwareVersionNo = Convert.ToInt32(_dataNode.SelectSingleNode("FirmwareVersion").InnerText);
            // UBootVersion is optional; when the element is absent m_ubootVersionNo keeps whatever
            // value it held before the call.
            XmlNode _ubootVersionNode = _dataNode.SelectSingleNode("UBootVersion");
            if (_ubootVersionNode != null)
                m_ubootVersionNo = Convert.ToInt32(_dataNode.SelectSingleNode("UBootVersion").InnerText);
            doc = null;

            // The method only ever returns true; any parse failure surfaces as an exception
            // instead of a false result.
            return true;
        }

        /// <summary>
        /// Load device xml structure from Extranet
        /// </summary>
        /// <param name="_xml">the xml</param>
        /// <returns>true if correctly parsed</returns>
        public bool LoadFromExtranetXml(XmlDocument _xml)
        {
            // Expects response/output/data/device with device_type and pcb children, while
            // last_calibration_key may be absent. Values come from attributes, not element text,
            // and a missing required attribute makes GetNamedItem return null so the .Value access
            // throws.
            XmlNode _devNode = _xml.SelectSingleNode("/response/output/data/device");
            XmlNode _devType = _devNode.SelectSingleNode("device_type");
            XmlNode _pcbNode = _devNode.SelectSingleNode("pcb");
            XmlNode _lastCalNode = _devNode.SelectSingleNode("last_calibration_key");
            p_DeviceNr = Convert.ToInt32(_devNode.Attributes.GetNamedItem("equipment_no").Value);
            p_ExtranetDeviceId = Convert.ToInt32(_devNode.Attributes.GetNamedItem("id").Value);
            p_ExtranetAssignedCompanyId = Convert.ToInt32(_devNode.Attributes.GetNamedItem("assigned_company_id").Value);
            // pcb_id is parsed as Int32, widened to long, and stored through p_PcbId and PcbId
            // into m_PcbId.
            p_PcbId = Convert.ToInt32(_devNode.Attributes.GetNamedItem("pcb_id").Value);
            p_PcbSerialId = _pcbNode.Attributes.GetNamedItem("pcb_serial_id").Value;
            p_PcbNr = Convert.ToInt32(_pcbNode.Attributes.GetNamedItem("pcb_no").Value);
            // Enum.Parse takes a case-sensitive member name such as GARRALIA340_RND or a number
            // such as 2; an unknown name throws ArgumentException, while any number parses, even
            // one with no member.
            p_DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), _devType.Attributes.GetNamedItem("code").Value);
            if (_lastCalNode != null)
            {
                // A missing or empty calibration_end leaves the due date unchanged; otherwise
                // Convert.ToDateTime parses the text with the current culture.
                if ((_lastCalNode.Attributes.GetNamedItem("calibration_end") != null) && _lastCalNode.Attributes.GetNamedItem("calibration_end").Value != "")
                {
                    p_CalibrationDueDate = Convert.ToDateTime(_lastCalNode.Attributes.GetNamedItem("calibration_end").Value);
                }
            }
            return true;
        }



        #region "public props"

        /// <summary>
        /// pcb id
        /// </summary>
        public long p_PcbId { get { return PcbId; } set { PcbId = value; } }
        public string p_PcbSerialId { get { return m_PcbSerialId; } set { m_PcbSerialId = value; } }
        public int p_PcbNr { get { return m_PcbNr; } set { m_PcbNr = value; } }
        public int p_ExtranetDeviceId { get { return m_ExtranetDeviceId; } set { m_ExtranetDeviceId = value; } }
        public int p_ExtranetAssignedCompanyId { get { return m_ExtranetAssignedCompanyId; } set { m_ExtranetAssignedCompanyId = value; } }
        public long p_DeviceNr { get { return m_DeviceNr; } set { m_DeviceNr = value; } }
        public long p_EquipmentNr { get { return m_DeviceNr; } set { m_DeviceNr = value; } }
        public DeviceType p_DeviceType { get { return m_DeviceType; } set { m_DeviceType = value; } }
        public int p_PcbIssue { get { return m_PcbIssue; } set { m_PcbIssue = value; } }
        public int p_BatchNr { get { return m_BatchNr; } set { m_BatchNr = value; } }
        public int p_BatchMonth { get { return m_BatchMonth; } set { m_BatchMonth = value; } }
        public int p_BatchYear { get { return m_BatchYear; } set { m_BatchYear = value; } }
        public DateTime p_CalibrationDueDate { get { return m_CalibrationDueDate; } set { m_CalibrationDueDate = value; } }
        public string p_DeviceComment { get { return m_DeviceComment; } set { m_DeviceComment = value; } }
        public string p_DevicePoNo { get { return m_DevicePoNo; } set { m_DevicePoNo = value; } }
        public long p_DeviceGARRALIAPoNo { get { return m_DeviceGARRALIAPoNo; } set { m_DeviceGARRALIAPoNo = value; } }



        /// <summary>
        /// software code as defined at extranet
        /// </summary>
        public SoftwareCode softwareCode
        { get { return m_softwareCode; } set { m_softwareCode = value; } }

        /// <summary>
        /// kernel version number
        /// </summary>
        public int kernelVersionNo { get { return m_kernelVersionNo; } set { m_kernelVersionNo = value; } }

        /// <summary>
        /// fpga version number
        /// </summary>
        public int fpgaVersionNo { get { return m_fpgaVersionNo; } set { m_fpgaVersionNo = value; } }

        /// <summary>
        /// firmware version number
        /// </summary>
        public int firmwareVersionNo { get { return m_firmwareVersionNo; } set { m_firmwareVersionNo = value; } }

        /// <summary>
        /// webservice version number
        /// </summary>
        public int webserviceVersionNo { get { return m_webserviceVersionNo; } set { m_webserviceVersionNo = value; } }

        /// <summary>
        /// uboot version number
        /// </summary>
        public int ubootVersionNo { get { return m_ubootVersionNo; } set { m_ubootVersionNo = value; } }

        /// <summary>
        /// update package version number
        /// </summary>
        public int updatePackageVersionNo { get { return m_updatePackageVersionNo; } set { m_updatePackageVersionNo = value; } }



        /// <summary>
        /// pcb id
        /// </summary>
        public long PcbId
        {
            // Single store behind both PcbId and p_PcbId; both read and write m_PcbId.
            get { return m_PcbId; }
            set { m_PcbId = value; }
        }
        #endregion "public props"

    } // class GARRALIADeviceInfo

    #endregion "GARRALIADeviceInfo"
} // namespace GARRALIA.SharedClasses
