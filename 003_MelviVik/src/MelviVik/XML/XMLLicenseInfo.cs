/*
 * Keeps licence data in an XML file through the base class helpers ReadSubElement and
 * WriteSubElement. Serial, hardware code, user name and company go under one parent element, and
 * the update licence number goes under another. OpenDocument must run before any load or store.
 * When the file or its folder is missing, OpenDocument creates and saves a new document holding a
 * declaration and a root element with a time stamp and a note. The load and store methods catch
 * and log their own exceptions, so callers never see them. Afterwards each method logs ToString,
 * which lists element names rather than values.
 */
using System;
using SingletonLogger.Logger;
using System.Xml;
using System.IO;
using MelviVik.Business;

namespace MelviVik.XML
{
    class XMLLicenseInfo : XML
    {
        /// <summary>
        /// These strings are XML element names, not licence values; the same names are used for
        /// reading and writing.
        /// </summary>
        private string m_licenseElement = "LicenseParameters";
        private string m_licenseUpdateElement = "UpdateLicenseParameters";
        private string m_licenseSerialNr = "Serial";
        private string m_licenseHwCode = "HardwareCode";
        private string m_licenseUpdateLicenseNr = "UpdateLicense";
        private string m_licenseUsername = "Username";
        private string m_licenseCompanyName = "Company";

        /// <summary>
        /// Directory where the platform install files are located.
        /// </summary>
        private static string m_AllUsersPublicFolder = BusinessLogic.GetAllUsersPublicFolder();
        
        /// <summary>
        /// Default base license parameter file.
        /// </summary>
        public XMLLicenseInfo()
            : base(Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "license.xml"))
        {
            // m_additionalNote becomes the text of the Note element when CreateNewXML builds a new
            // file.
            this.m_additionalNote = "Licence information";
        }
        public XMLLicenseInfo(string fullFileName)
            : base(fullFileName)
        {
            this.m_additionalNote = "Licence information";
        }

        public override void OpenDocument()
        {
            try
            {
                // Any exception other than the two not-found cases below, such as malformed XML,
                // passes to the caller unchanged.
                m_xmlDoc.Load(this.p_FileName);

                Log.Instance.LogMsg("Opening XML file " + p_FileName,
                    SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (DirectoryNotFoundException dne)
            {
                // A missing folder is handled the same way as a missing file. If creating the file
                // also fails, the original not-found message is thrown as a plain Exception, and
                // CreateNewXML has already logged its own error.
                Log.Instance.LogMsg("XML file " + p_FileName + "not found", Log.Level.WARNING);
                try
                {
                    CreateNewDocument();
                }
                catch 
                {
                    throw new Exception(dne.Message);
                }
            }
            catch (FileNotFoundException fne)
            {
                Log.Instance.LogMsg("XML file " + p_FileName + "not found", Log.Level.WARNING);
                try
                {
                    CreateNewDocument();
                }
                catch
                {
                    throw new Exception(fne.Message);
                }
            }
        }

        /// <summary>
        /// Create a new, empty license xml document.
        /// </summary>
        public void CreateNewDocument()
        {
            Log.Instance.LogMsg("Creating new XML file " + p_FileName, Log.Level.WARNING);

            // A fresh XmlDocument drops anything left from the failed Load. CreateNewXML appends a
            // declaration and a root, and a document can hold only one of each.
            m_xmlDoc = new XmlDocument();
            this.CreateNewXML();
        }

        public void LoadUpdateLicenceParameters(ref MelviVik.License.LicenseInfo li)
        {
            try
            {
                // If the read throws, p_UpdateLicenseNr keeps whatever value it had before the
                // call.
                li.p_UpdateLicenseNr = ReadSubElement(
                    this.m_licenseUpdateElement, this.m_licenseUpdateLicenseNr);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading update license parameters: " + ex.Message, Log.Level.ERR);
            }

            // This logs the element names from ToString, not the values just read.
            Log.Instance.LogMsg("Reading: " + this.ToString(), SingletonLogger.Logger.Log.Level.DEBUG);
        }

        public void LoadLicenceParameters(ref MelviVik.License.LicenseInfo li)
        {
            try
            {
                // The reads run in this order: company, user, hardware code, serial. An exception
                // leaves the failing property and every later one unchanged, while the earlier
                // ones are already filled in.
                li.p_Company = ReadSubElement(
                    this.m_licenseElement, this.m_licenseCompanyName);
                li.p_Username = ReadSubElement(
                   this.m_licenseElement, this.m_licenseUsername);
                li.p_HardwareCode = ReadSubElement(
                    this.m_licenseElement, this.m_licenseHwCode);
                li.p_SerialNr = ReadSubElement(
                    this.m_licenseElement, this.m_licenseSerialNr);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading update license parameters: " + ex.Message, Log.Level.ERR);
            }

            Log.Instance.LogMsg("Reading: " + this.ToString(), SingletonLogger.Logger.Log.Level.DEBUG);
        }

        public void StoreUpdateLicenceParameters(MelviVik.License.LicenseInfo li)
        {
            try
            {
                // A failed write is logged and swallowed, so the caller cannot tell whether the
                // update number was written.
                WriteSubElement(this.m_licenseUpdateElement,
                        this.m_licenseUpdateLicenseNr, li.p_UpdateLicenseNr);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error writing update license parameters: " + ex.Message, Log.Level.ERR);
            }
            Log.Instance.LogMsg("Writing: " + this.ToString(), SingletonLogger.Logger.Log.Level.DEBUG);
        }

        public void StoreLicenceParameters(MelviVik.License.LicenseInfo li)
        {
            try
            {
                // The writes run in this order: serial, hardware code, user name, company. An
                // exception stops the remaining writes, and the ones already done stay in the
                // document.
                WriteSubElement(this.m_licenseElement,
                        this.m_licenseSerialNr, li.p_SerialNr);
                WriteSubElement(this.m_licenseElement,
                        this.m_licenseHwCode, li.p_HardwareCode);
                WriteSubElement(this.m_licenseElement,
                        this.m_licenseUsername, li.p_Username);
                WriteSubElement(this.m_licenseElement,
                       this.m_licenseCompanyName, li.p_Company);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error writing analysis license parameters: " + ex.Message, Log.Level.ERR);
            }

            Log.Instance.LogMsg("Writing: " + this.ToString(), SingletonLogger.Logger.Log.Level.DEBUG);
        }

        protected override void CreateNewXML()
        {
            string msg = "new XML header: ";

            try
            {
                XmlElement xmlOutfile;
                XmlDeclaration xmldecl;
                // The declaration is appended before the root so it comes first in the saved file.
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(xmldecl);

                // Add global configuration parameters    
                XmlElement root = m_xmlDoc.CreateElement(m_rootElement);

                // DateTime.Now.ToString uses the current culture, so the time stamp's format
                // depends on the machine's regional settings.
                xmlOutfile = m_xmlDoc.CreateElement("Time");
                xmlOutfile.InnerText = DateTime.Now.ToString();
                // When root has no children, LastChild is null, and InsertAfter with a null
                // reference places the node first. Later calls then append after the last child.
                root.InsertAfter(xmlOutfile, root.LastChild);
                msg += "Time " + xmlOutfile.InnerText;

                xmlOutfile = m_xmlDoc.CreateElement("Note");
                xmlOutfile.InnerText = this.m_additionalNote;
                root.InsertAfter(xmlOutfile, root.LastChild);
                msg += "Note " + xmlOutfile.InnerText;

                m_xmlDoc.AppendChild(root);

                xmlOutfile = m_xmlDoc.DocumentElement;

                if (!Directory.Exists(this.p_FileName))
                {
                    // Creates the folder that holds the file; CreateDirectory does nothing if the
                    // folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(this.p_FileName));
                }

                // The new file is saved straight away, so it exists on disk before any licence
                // value is written.
                m_xmlDoc.Save(this.p_FileName);
            }
            catch (Exception ex)
            {
                // The log line includes msg, which shows how far the header got before the
                // failure. The rethrow reaches OpenDocument, which replaces it with the not-found
                // message.
                Log.Instance.LogMsg("Error in CreateNewXML (" + msg + "): " + ex.Message, Log.Level.ERR);
                throw new Exception(ex.Message);
            }

            Log.Instance.LogMsg(msg, Log.Level.WARNING);
        }

        public override string ToString()
        {
            // Reports the configured element names, so the text is the same for every instance no
            // matter what the file holds.
            return "XMLAppConfig: " +
               "UpdateLicenceNr " + this.m_licenseUpdateLicenseNr +
               ", SerialNr " + this.m_licenseSerialNr +
               ", HardwareCode " + this.m_licenseHwCode + 
               ", Username " + this.m_licenseUsername +
               ", Company " + this.m_licenseCompanyName;
        }
    }
}
