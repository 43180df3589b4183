/*
 * Stores and reads two device connection settings, an IP address string and a COM port string, as
 * children of a DeviceConnections element under the root of an XML file (deviceConnection.xml in
 * the dynamic update folder by default). Each load or store method first calls OpenDocument, which
 * reloads the shared m_xmlDoc from the file; if the file or its folder is missing, OpenDocument
 * calls the overridden CreateNewXML to build and save a fresh file. Reads go through
 * ReadSubElement, and writes go through WriteSubElement, which saves the file after every change.
 * Errors are logged and swallowed: load methods return false, and store methods give the caller no
 * signal.
 */
using System;
using SingletonLogger.Logger;
using System.Xml;
using System.IO;
using MelviVik.Business;

namespace MelviVik.XML
{
    /// <summary>
    /// Storage class for all device connection specific parameters.
    /// </summary>
    class XMLDeviceConnection : XML
    {
        /// <summary>
        /// Group element directly under the root; because the constructors pass only a filename,
        /// the root keeps the base default name, giving paths such as
        /// root/DeviceConnections/GARRALIA270IP.
        /// </summary>
        private string m_devConElement = "DeviceConnections";
        private string m_devConTALLALIN_ipAddress = "GARRALIA270IP";
        private string m_devConGARRALIA170_ComPort = "GARRALIA170ComPort";
        
        /// <summary>
        /// The static m_FileName is initialized before this base call runs. The note set afterwards
        /// replaces the one the base constructor set, and it is what CreateNewXML writes into the
        /// Note element.
        /// </summary>
        public XMLDeviceConnection()
            : base(XMLDeviceConnection.m_FileName)
        {
            this.m_additionalNote = "Device connectivity parameter file";
        }
        public XMLDeviceConnection(string filename)
            : base(filename)
        {
            this.m_additionalNote = "Device connectivity parameter file";
        }

        /// <summary>
        /// Returns true whenever no exception occurs, even if the element is absent; ip is then set
        /// to null. If the document has no root element, ReadSubElement throws; ip is left
        /// untouched and false is returned. If several matching elements exist, the value of the
        /// last one wins.
        /// </summary>
        public bool LoadGARRALIA270IP(ref string ip)
        {
            try
            {
                OpenDocument();
                ip = ReadSubElement(
                    this.m_devConElement, this.m_devConTALLALIN_ipAddress);
                Log.Instance.LogMsg("Reading TALLALIN IP address: " + ip, SingletonLogger.Logger.Log.Level.DEBUG);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading TALLALIN IP address: " + ex.Message, SingletonLogger.Logger.Log.Level.ERR);
            }
            return false;
        }

        /// <summary>
        /// WriteSubElement creates DeviceConnections and the value element when they are missing,
        /// then saves the file. Any exception ends here after being logged, so a failed save is not
        /// visible to the caller.
        /// </summary>
        public void StoreGARRALIA270IP(string ip)
        {
            try
            {
                OpenDocument();
                WriteSubElement(
                    this.m_devConElement, this.m_devConTALLALIN_ipAddress, ip);
                Log.Instance.LogMsg("Reading TALLALIN IP address: " + ip, SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading TALLALIN IP address: " + ex.Message, SingletonLogger.Logger.Log.Level.ERR);
            }
        }

        /// <summary>
        /// Same flow as LoadGARRALIA270IP, using the COM port element name instead.
        /// </summary>
        public bool LoadGARRALIA170ComPort(ref string comPort)
        {
            try
            {
                OpenDocument();
                comPort = ReadSubElement(
                    this.m_devConElement, this.m_devConGARRALIA170_ComPort);
                Log.Instance.LogMsg("Reading GARRALIA170 Com port: " + comPort, SingletonLogger.Logger.Log.Level.DEBUG);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading GARRALIA170 Com port: " + ex.Message, SingletonLogger.Logger.Log.Level.ERR);
            }
            return false;
        }

        /// <summary>
        /// Same flow as StoreGARRALIA270IP; the COM port value is stored as element text.
        /// </summary>
        public void StoreGARRALIA170ComPort(string comPort)
        {
            try
            {
                OpenDocument();
                WriteSubElement(
                    this.m_devConElement, this.m_devConGARRALIA170_ComPort, comPort);
                Log.Instance.LogMsg("Reading GARRALIA170 Com port: " + comPort, SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading GARRALIA170 Com port: " + ex.Message, SingletonLogger.Logger.Log.Level.ERR);
            }
        }

        /// <summary>
        /// Reached from OpenDocument when the file or folder is missing. Unlike the base version,
        /// it always saves to p_FileName and has no stream branch.
        /// </summary>
        protected override void CreateNewXML()
        {
            string msg = "new XML header: ";

            try
            {
                XmlElement xmlOutfile;
                XmlDeclaration xmldecl;
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(xmldecl);

                // Add global configuration parameters    
                XmlElement root = m_xmlDoc.CreateElement(m_rootElement);

                // DateTime.Now.ToString() uses the current culture's format, so the stored text
                // depends on machine settings.
                xmlOutfile = m_xmlDoc.CreateElement("Time");
                xmlOutfile.InnerText = DateTime.Now.ToString();
                root.InsertAfter(xmlOutfile, root.LastChild);
                msg += "Time " + xmlOutfile.InnerText;

                xmlOutfile = m_xmlDoc.CreateElement("Note");
                xmlOutfile.InnerText = this.m_additionalNote;
                root.InsertAfter(xmlOutfile, root.LastChild);
                msg += "Note " + xmlOutfile.InnerText;

                // The root is appended after the declaration, so the declaration stays first; Time
                // and Note are already inside it.
                m_xmlDoc.AppendChild(root);

                xmlOutfile = m_xmlDoc.DocumentElement;

                // The check is made on the file path itself, so the parent folder is passed to
                // CreateDirectory, which does nothing if that folder already exists.
                if (!Directory.Exists(this.p_FileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.p_FileName));
                }

                m_xmlDoc.Save(this.p_FileName);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in CreateNewXML (" + msg + "): " + ex.Message, Log.Level.ERR);
                // This is thrown from inside OpenDocument's catch block, so it leaves OpenDocument
                // and is logged again by the calling load or store method.
                throw new Exception(ex.Message);
            }

            // The message has no separator between parts, e.g. "new XML header: Time <time>Note
            // Device connectivity parameter file".
            Log.Instance.LogMsg(msg, Log.Level.WARNING);
        }
      
        /// <summary>
        /// The default device connection file.
        /// </summary>
        public static string m_FileName = Path.Combine(BusinessLogic.p_DynamicUpdateFolder,
            "deviceConnection.xml");
    }
}
