/*
 * Reads and writes licence data in an XML file through the base class helpers ReadSubElement and
 * WriteSubElement. Serial, hardware code, user name and company go under one parent element, and
 * the update licence number goes under another. OpenDocument loads the file. When the file or its
 * folder is missing, it builds and saves a document holding a declaration and a root element with
 * a time stamp and a note. The load and store methods catch and log exceptions instead of passing
 * them on, and every call ends with a debug entry listing the element names.
 */
using System;
using SingletonLogger;
using LogLevel = SingletonLogger.Logger.Log.Level;
using NormeDex.Business;
using NormeDex.License;
using System.Xml;


namespace NormeDex.XML
{
    class XMLLicenseInfo : XML
    {
        /// <summary>
        /// This is evaluated once when the class is first used, before any constructor runs, and
        /// the default file path is built from it.
        /// </summary>
        private static string m_AllUsersPublicFolder = BusinessLogic.GetAllUsersPublicFolder();

        /// <summary>
        /// These strings are XML element names, not licence values.
        /// </summary>
        private string m_licenseElement = "LicenseParameters";
        private string m_licenseUpdateElement = "UpdateLicenseParameters";
        
        private string m_licenseSerialNr = "Serial";
        private string m_licenseHwCode = "HardwareCode";
        private string m_licenseUpdateLicenseNr = "UpdateLicense";

        private string m_licenseUsername = "Username";
        private string m_licenseCompanyName = "Company";

        /// <summary>
        /// The path is joined with literal backslashes, so the public folder is expected without a
        /// trailing separator, and the file sits in a fixed subfolder beneath it.
        /// </summary>
        public XMLLicenseInfo()
            : base(m_AllUsersPublicFolder + @"\Documents\GARRALIA\MelviVik\license.xml")
        {
            // m_additionalNote becomes the Note element's text when CreateNewXML builds a new
            // file.
            m_additionalNote = "Licence information";
        }

        public XMLLicenseInfo(string fullFileName)
            : base(fullFileName)
        {
            m_additionalNote = "Licence information";
        }

        public override void OpenDocument()
        {
            try
            {
                // Exceptions other than the two not-found cases below, such as malformed XML,
                // reach the caller unchanged.
                m_xmlDoc.Load(p_FileName);
                Logger.Log.Instance.LogMsg("Opening XML file " + p_FileName, LogLevel.Debug);
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                // A missing folder and a missing file are handled alike. If creation fails too,
                // the not-found message is thrown as a plain Exception, and the creation error is
                // only logged.
                Logger.Log.Instance.LogMsg("XML file " + p_FileName + "not found", LogLevel.Warning);
                try
                {
                    CreateNewDocument();
                }
                catch
                {
                    throw new Exception(e.Message);
                }
            }
            catch (System.IO.FileNotFoundException e)
            {
                Logger.Log.Instance.LogMsg("XML file " + p_FileName + "not found", LogLevel.Warning);
                try
                {
                    CreateNewDocument();
                }
                catch
                {
                    throw new Exception(e.Message);
                }
            }
        }

        public void CreateNewDocument()
        {
            Logger.Log.Instance.LogMsg("Creating new XML file " + p_FileName, LogLevel.Warning);
            // Replacing the document discards anything left from the failed Load, so CreateNewXML
            // always starts from an empty document.
            m_xmlDoc = new XmlDocument();
            CreateNewXML();
        }

        public void LoadUpdateLicenceParameters(ref LicenseInfo li)
        {

            try
            {
                // If this read throws, p_UpdateLicenseNr keeps its previous value.
                li.p_UpdateLicenseNr = ReadSubElement(this.m_licenseUpdateElement, this.m_licenseUpdateLicenseNr);
            }
            catch (Exception e)
            {
                Logger.Log.Instance.LogMsg("Error reading update license parameters: " + e.Message, LogLevel.Error);
            }
            Logger.Log.Instance.LogMsg("Reading: " + this.ToString(), LogLevel.Debug);
        }

        public void LoadLicenceParameters(ref LicenseInfo li)
        {

            try
            {
                // The properties are filled in order. An exception leaves the failing property and
                // all later ones unchanged, while the earlier ones are already set.
                li.p_Company = ReadSubElement(this.m_licenseElement, this.m_licenseCompanyName);
                li.p_Username = ReadSubElement(this.m_licenseElement, this.m_licenseUsername);

                li.p_HardwareCode = ReadSubElement(this.m_licenseElement, this.m_licenseHwCode);
                li.p_SerialNr = ReadSubElement(this.m_licenseElement, this.m_licenseSerialNr);
            }
            catch (Exception e)
            {
                Logger.Log.Instance.LogMsg("Error reading update license parameters: " + e.Message, LogLevel.Error);
            }
            Logger.Log.Instance.LogMsg("Reading: " + this.ToString(), LogLevel.Debug);
        }

        public void StoreUpdateLicenceParameters(LicenseInfo li)
        {
            try
            {
                // Failures are logged at error level and swallowed, so the caller cannot tell
                // whether the write happened.
                WriteSubElement(this.m_licenseUpdateElement, this.m_licenseUpdateLicenseNr, li.p_UpdateLicenseNr);
            }
            catch (Exception e)
            {
                Logger.Log.Instance.LogMsg("Error writing update license parameters: " + e.Message, LogLevel.Error);
            }
            Logger.Log.Instance.LogMsg("Writing: " + this.ToString(), LogLevel.Debug);
        }

        public void StoreLicenceParameters(LicenseInfo li)
        {
            try
            {
                // An exception stops the remaining writes, and the ones already made stay in the
                // document.
                WriteSubElement(this.m_licenseElement, this.m_licenseSerialNr, li.p_SerialNr);
                WriteSubElement(this.m_licenseElement, this.m_licenseHwCode, li.p_HardwareCode);

                WriteSubElement(this.m_licenseElement, this.m_licenseUsername, li.p_Username);
                WriteSubElement(this.m_licenseElement, this.m_licenseCompanyName, li.p_Company);
            }
            catch (Exception e)
            {
                Logger.Log.Instance.LogMsg("Error writing analysis license parameters: " + e.Message, LogLevel.Error);
            }
            Logger.Log.Instance.LogMsg("Writing: " + this.ToString(), LogLevel.Debug);
        }

        protected override void CreateNewXML()
        {
            String tmp = "new XML header: ";
            try
            {
                //Create XML declaration show it is a XML document
                XmlDeclaration xmldecl;
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                // The declaration goes first so it precedes the root in the saved file.
                m_xmlDoc.AppendChild(xmldecl);

                //Create root element
                XmlElement root;
                root = m_xmlDoc.CreateElement(m_rootElement);

                XmlElement xmlNode = m_xmlDoc.CreateElement("Time");
                // The time stamp uses the current culture's date format.
                xmlNode.InnerText = System.DateTime.Now.ToString();
                // On the empty root LastChild is null, so InsertAfter places the node first; the
                // Note element then follows it.
                root.InsertAfter(xmlNode, root.LastChild);
                tmp += "Time " + xmlNode.InnerText;

                xmlNode = m_xmlDoc.CreateElement("Note");
                xmlNode.InnerText = m_additionalNote;
                root.InsertAfter(xmlNode, root.LastChild);
                tmp += "Note " + xmlNode.InnerText;

                m_xmlDoc.AppendChild(root);

                root = m_xmlDoc.DocumentElement;

                if (!System.IO.Directory.Exists(p_FileName))
                {
                    // Creates the file's folder; CreateDirectory does nothing if the folder
                    // exists.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(p_FileName));
                }
                // Saved straight away, so a new file exists on disk before any licence value is
                // written.
                m_xmlDoc.Save(p_FileName);
            }
            catch (Exception e)
            {
                // The partial header text in tmp shows how far building got. The exception is
                // rethrown so OpenDocument can report the failure.
                Logger.Log.Instance.LogMsg("Error in CreateNewXML (" + tmp + "): " + e.Message, LogLevel.Error);
                throw new Exception(e.Message);
            }
            Logger.Log.Instance.LogMsg(tmp, LogLevel.Warning);
        }

        public override string ToString()
        {
            // Lists the configured element names, not the stored values, so the result is the same
            // for every instance.
            string res = "XMLAppConfig: ";
            res += "UpdateLicenceNr " + m_licenseUpdateLicenseNr;
            res += ", SerialNr " + m_licenseSerialNr;
            res += ", HardwareCode " + m_licenseHwCode;
            res += ", Username " + m_licenseUsername;
            res += ", Company " + m_licenseCompanyName;
            return res;
        }
    }
}
