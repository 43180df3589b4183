/*
 * Reads device information (several version strings, PCB identifiers and a process id) from an XML
 * file, device.xml in the dynamic update folder by default, into string properties. LoadDeviceInfo
 * accepts two layouts per value: a /Device/Information/<Tag> element carrying a Value attribute,
 * or, when that path is absent, a direct child of the document element whose inner XML is the
 * value. Unlike the base class, OpenDocument here never creates a missing file; it throws instead.
 * Load errors are logged and swallowed, so properties read before the failure keep their new
 * values. ToString summarizes the properties rather than the XML.
 */
using System;
using SingletonLogger.Logger;
using System.IO;
using System.Xml;
using MelviVik.Business;

namespace MelviVik.XML
{
    /// <summary>
    /// The "DeviceInformation" root name given to the base is used only by base writes and file
    /// creation; the reads here use whatever document element the file has.
    /// </summary>
    class XMLDeviceInfo : XML
    {
        private static string m_MyDocFolder = BusinessLogic.GetAllUsersPublicFolder();

        private string m_infoVersion;
        private string m_firmwareVersion;
        private string m_kernelVersion;
        private string m_fpgaVersion;
        private string m_ubootVersion;
        private string m_webserviceVersion;
        private string m_PCBSerialId;
        private string m_PCBNr;
        private string m_eqNr;
        private string m_PCBIssue;
        private string m_procesId;
        /// <summary>
        /// Set to INSTRUMENT only by the filename constructor; the default constructor leaves the
        /// enum's default value. Nothing in the file sets or reads it.
        /// </summary>
        private GARRALIA.SharedClasses.Enums.SoftwareCode m_softwareCode;
        /// <summary>
        /// Each tag serves as both the element name under /Device/Information and the fallback
        /// child name under the document element.
        /// </summary>
        private string m_infoVersionTag = "InfoVersion";
        private string m_firmwareVersionTag = "FirmwareVersion";
        private string m_kernelVersionTag = "KernelVersion";
        private string m_fpgaVersionTag = "FpgaVersion";
        private string m_ubootVersionTag = "UBootVersion";
        private string m_PCBSerialIdTag = "SerialNr";
        private string m_PCBIssueTag = "PcbIssue";
        /// <summary>
        /// Used only in the fallback path; the primary process id comes from the process_id
        /// attribute of an App element.
        /// </summary>
        private string m_procesIdTag = "ProcesID";
        private string m_PCBNrTag = "PcbNr";
        private string m_eqNrTag = "EqNr";

        public XMLDeviceInfo()
            : base(Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "device.xml"), "DeviceInformation")
        { }
        public XMLDeviceInfo(string filename)
            : base(filename, "DeviceInformation")
        {
            this.m_softwareCode = GARRALIA.SharedClasses.Enums.SoftwareCode.INSTRUMENT;
        }

        /// <summary>
        /// Loads only from p_FileName and ignores the XML stream. A missing file or folder is
        /// logged and rethrown as a plain Exception; other errors, such as malformed XML, propagate
        /// unchanged to the caller.
        /// </summary>
        public override void OpenDocument()
        {
            try
            {
                m_xmlDoc.Load(this.p_FileName);

                Log.Instance.LogMsg("Opening XML config file " + p_FileName,
                    SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (DirectoryNotFoundException dne)
            {
                Log.Instance.LogMsg("XML config file " + p_FileName + "not found", Log.Level.ERR);
                throw new Exception(dne.Message);
            }
            catch (FileNotFoundException fne)
            {
                Log.Instance.LogMsg("XML config file " + p_FileName + "not found", Log.Level.ERR);
                throw new Exception(fne.Message);
            }
        }

        /// <summary>
        /// Load stored device information into this object.
        /// </summary>
        public void LoadDeviceInfo()
        {
            try
            {
                OpenDocument();

                // The absolute path matches only when the document element is named Device.
                XmlNode node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_infoVersionTag);
                if (node != null)
                {
                    // If the node lacks a Value attribute, this throws NullReferenceException; the
                    // catch below then skips every remaining field.
                    p_infoVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    // ReadElement returns the inner XML of the last matching direct child, or null
                    // if there is none. For example, <X><InfoVersion>1.2</InfoVersion></X> gives
                    // "1.2".
                    this.p_infoVersion = ReadElement(m_infoVersionTag);
                }
                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_firmwareVersionTag);
                if (node != null)
                {
                    p_firmwareVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_firmwareVersion = ReadElement(m_firmwareVersionTag);
                }
                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_kernelVersionTag);
                if (node != null)
                {
                    p_kernelVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_kernelVersion = ReadElement(m_kernelVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_fpgaVersionTag);
                if (node != null)
                {
                    p_fpgaVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_fpgaVersion = ReadElement(m_fpgaVersionTag);
                }
                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_ubootVersionTag);
                if (node != null)
                {
                    p_ubootVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_ubootVersion = ReadElement(m_ubootVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBSerialIdTag);
                if (node != null)
                {
                    p_PCBSerialId = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBSerialId = ReadElement(m_PCBSerialIdTag);
                }
                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBIssueTag);
                if (node != null)
                {
                    p_PCBIssue = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBIssue = ReadElement(m_PCBIssueTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBNrTag);
                if (node != null)
                {
                    p_PCBNr = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBNr = ReadElement(m_PCBNrTag);
                }
                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_eqNrTag);
                if (node != null)
                {
                    p_eqNr = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_eqNr = ReadElement(m_eqNrTag);
                }

                // Selects the App element whose name attribute equals garralia280 and reads its
                // process_id attribute, which must exist.
                node = m_xmlDoc.SelectSingleNode("/Device/Apps/App[@name='garralia280']");
                if (node != null)
                {
                    p_procesId = node.Attributes["process_id"].Value;
                }
                else
                {
                    this.p_procesId = ReadElement(m_procesIdTag);
                }
            }
            catch (Exception ex)
            {
                // Fields not reached before the error keep their previous values.
                Log.Instance.LogMsg("Error reading device info XML: " + ex.Message, Log.Level.ERR);
            }

            // Runs even after an error, logging the summary from the override below rather than
            // the document XML.
            Log.Instance.LogMsg("Loading: " + ToString(), SingletonLogger.Logger.Log.Level.DEBUG);
        }

        /// <summary>
        /// Returns reading as a string instead of writing the string to a file.
        /// </summary>
        /// <returns>A string with all parameters and values.</returns>
        public override string ToString()
        {
            return "XMLDeviceInfo " +
                "infoVersion " + this.p_infoVersion +
                ", firmwareVersion " + this.p_firmwareVersion +
                ", kernelVersion " + this.p_kernelVersion +
                ", fpgaVersion " + this.p_fpgaVersion +
                ", ubootVersion " + this.p_ubootVersion +
                ", PCBSerialId " + this.p_PCBSerialId +
                ", PCBNr " + this.p_PCBNr +
                ", eqNr " + this.p_eqNr +
                ", PCBIssue " + this.p_PCBIssue +
                ", procesId " + this.p_procesId;
        }

        public string p_infoVersion
        {
            get { return m_infoVersion; }
            set { m_infoVersion = value; }
        }
        public string p_firmwareVersion
        {
            get { return m_firmwareVersion; }
            set { m_firmwareVersion = value; }
        }
        public string p_kernelVersion
        {
            get { return m_kernelVersion; }
            set { m_kernelVersion = value; }
        }
        public string p_fpgaVersion
        {
            get { return m_fpgaVersion; }
            set { m_fpgaVersion = value; }
        }
        public string p_ubootVersion
        {
            get { return m_ubootVersion; }
            set { m_ubootVersion = value; }
        }
        /// <summary>
        /// LoadDeviceInfo never sets this property, and ToString leaves it out.
        /// </summary>
        public string p_webserviceVersion
        {
            get { return m_webserviceVersion; }
            set { m_webserviceVersion = value; }
        }
        public string p_PCBSerialId
        {
            get { return m_PCBSerialId; }
            set { m_PCBSerialId = value; }
        }
        public string p_PCBNr
        {
            get { return m_PCBNr; }
            set { m_PCBNr = value; }
        }
        public string p_eqNr
        {
            get { return m_eqNr; }
            set { m_eqNr = value; }
        }
        public string p_PCBIssue
        {
            get { return m_PCBIssue; }
            set { m_PCBIssue = value; }
        }
        public string p_procesId
        {
            get { return m_procesId; }
            set { m_procesId = value; }
        }

        public GARRALIA.SharedClasses.Enums.SoftwareCode softwareCode
        {
            get { return m_softwareCode; }
            set { m_softwareCode = value; }
        }
    }
}
