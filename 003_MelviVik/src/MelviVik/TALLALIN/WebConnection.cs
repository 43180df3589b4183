/*
 * Asks an update server, through an HTTP form POST, which firmware, kernel, FPGA, library image
 * and program image files apply to a device, then reads the XML reply into fields exposed as
 * properties. Both constructors gather the device's board and version identifiers. The XML-info
 * constructor also reads license, serial and hardware numbers from stored license data, and falls
 * back to fixed defaults when it cannot. GetXMLFile must run before ParseXMLParameters, unless the
 * reply text is supplied through p_XMLResponse, because parsing reads only the stored reply.
 * Network and parse failures are both logged and then rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace MelviVik.TALLALIN
{
    /// <summary>
    /// An instance holds one request and the last reply; nothing is reset between calls except by
    /// ParseXMLParameters, so the previous reply and parsed values remain until they are replaced.
    /// </summary>
    class WebConnection
    {
        /// <summary>
        /// Identifiers sent in the POST body: licenseNr, serialNr and hardwareNr come from license
        /// data or fixed defaults, and the rest come from the caller or the device info.
        /// </summary>
        private string m_licenseNr;
        private string m_serialNr;
        private string m_hardwareNr;
        private string m_pcbNr;
        private string m_pcbId;
        private string m_eqNr;
        private string m_pcbIssue;
        private string m_kernelVersion;
        private string m_fpgaVersion;
        private string m_firmwareVersion;
        /// <summary>
        /// Raw reply text from the last successful GetXMLFile or from p_XMLResponse;
        /// ParseXMLParameters reads nothing else.
        /// </summary>
        private string m_xml;
        /// <summary>
        /// Set from the reply's message element; ClearParameters does not reset it, so an earlier
        /// message stays when a later reply has none.
        /// </summary>
        private string m_customerMsg;

        //ftp login;
        private string m_license;
        /// <summary>
        /// Login values filled from the reply; ToString masks the username and password.
        /// </summary>
        private string m_server;
        private string m_username;
        private string m_passwd;
        //ftp firmware;
        private string m_firmwarePath;
        private string m_firmwareFilename;

        //ftp kernel;
        private string m_kernelPath;
        private string m_kernelFilename;

        //ftp fpga;
        private string m_fpgaPath;
        private string m_fpgaFilename;

        /// <summary>
        /// Both lists stay null until a parse reaches its list-building step, and each parse
        /// replaces them with new lists rather than adding to the old ones.
        /// </summary>
        private List<MelviVik.Base_Classes.FTPFile> m_libImagesList;
        private List<MelviVik.Base_Classes.FTPFile> m_programImagesList;

        private string m_url = "https://updates.example/license/Service/DeviceUpdateRequest.php";
        /// <summary>
        /// Sent as updaterVersion; both constructors set it to "2".
        /// </summary>
        private string m_updaterVersion;

        /// <summary>
        /// Takes every device value from the arguments and uses the fixed license, serial and
        /// hardware defaults without reading any license data.
        /// </summary>
        public WebConnection(string pcbId, string pcbNr, string eqNr, string pcbIssue, string firmwareVersion, string fpgaVersion, string kernelVersion)
        {
            string mesg = "";
            mesg = "WebConnection:";
            mesg = mesg + " pcbNr " + pcbNr;
            mesg = mesg + " pcbId " + pcbId;
            mesg = mesg + " eqNr " + eqNr;
            mesg = mesg + " pcbIssue " + pcbIssue;
            mesg = mesg + " firmwareVersion " + firmwareVersion;
            mesg = mesg + " fpgaVersion " + fpgaVersion;
            mesg = mesg + " kernelVersion " + kernelVersion;
            // Logged before storing, so the log shows the values exactly as passed.
            SingletonLogger.Logger.Log.Instance.LogMsg(mesg, SingletonLogger.Logger.Log.Level.DEBUG);

            m_licenseNr = "1234";
            m_serialNr = "4567";
            m_hardwareNr = "98765";
            m_pcbNr = pcbNr;
            m_pcbId = pcbId;
            m_eqNr = eqNr;
            m_pcbIssue = pcbIssue;
            m_kernelVersion = kernelVersion;
            m_firmwareVersion = firmwareVersion;
            m_fpgaVersion = fpgaVersion;
            m_updaterVersion = "2";
        }

        /// <summary>
        /// Loads license numbers first, then copies board and version values from the device info.
        /// </summary>
        public WebConnection(MelviVik.XML.XMLDeviceInfo di)
        {
            try
            {
                MelviVik.XML.XMLLicenseInfo xli = new MelviVik.XML.XMLLicenseInfo();
                MelviVik.License.LicenseInfo li = new MelviVik.License.LicenseInfo();
                // OpenDocument has to come before the load calls, which fill li through ref.
                xli.OpenDocument();
                xli.LoadLicenceParameters(ref li);
                m_serialNr = li.p_SerialNr;
                m_hardwareNr = li.p_HardwareCode;

                // The default is set before loading the update license, so a null update license
                // number leaves this value in place.
                m_licenseNr = "1234";
                xli.LoadUpdateLicenceParameters(ref li);
                if (li.p_UpdateLicenseNr != null)            // When Updater version 2 Licence is still not present, it returns null
                {
                    m_licenseNr = li.p_UpdateLicenseNr;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the license steps resets all three numbers together, discarding a
                // serial or hardware number that may already have been read, so the request never
                // mixes loaded values with defaults.
                SingletonLogger.Logger.Log.Instance.LogMsg(("Could not load correct license parameters: " + ex.Message), SingletonLogger.Logger.Log.Level.ERROR);
                m_licenseNr = "1234";
                m_serialNr = "4567";
                m_hardwareNr = "98765";
            }
            // These copies sit outside the try, so device fields are set even when license loading
            // failed.
            m_pcbNr = di.p_PCBNr;
            m_pcbId = di.p_PCBId;
            m_pcbIssue = di.p_PCBIssue;
            m_eqNr = di.p_eqNr;
            m_kernelVersion = di.p_kernelVersion;
            m_firmwareVersion = di.p_firmwareVersion;
            m_fpgaVersion = di.p_fpgaVersion;
            m_updaterVersion = "2";

            string mesg = "";
            mesg = "WebConnection:";
            mesg = mesg + " pcbNr " + m_pcbNr;
            mesg = mesg + " pcbId " + m_pcbId;
            mesg = mesg + " eqNr " + m_eqNr;
            mesg = mesg + " pcbIssue " + m_pcbIssue;
            mesg = mesg + " firmwareVersion " + m_firmwareVersion;
            mesg = mesg + " fpgaVersion " + m_fpgaVersion;
            mesg = mesg + " kernelVersion " + m_kernelVersion;
            SingletonLogger.Logger.Log.Instance.LogMsg(mesg, SingletonLogger.Logger.Log.Level.DEBUG);
        }

        public void GetXMLFile()
        {
            try
            {
                // ASCIIEncoding replaces non-ASCII characters with '?', so each character in the
                // body becomes exactly one byte.
                ASCIIEncoding encoding = new ASCIIEncoding();
                // Values are inserted as they stand, with no URL escaping; with the defaults the
                // body starts "licenseNr=1234&updaterVersion=2&softwareVersion=".
                string postData = string.Format("licenseNr={0}", m_licenseNr);
                postData += string.Format("&updaterVersion={0}", m_updaterVersion);
                // Reports the version of the assembly that contains this code, so the value
                // changes with each build of this program.
                postData += string.Format("&softwareVersion={0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                postData += string.Format("&serialNr={0}", m_serialNr);
                postData += string.Format("&hardwareNr={0}", m_hardwareNr);
                postData += string.Format("&pcbId={0}", m_pcbId);
                postData += string.Format("&pcbNr={0}", m_pcbNr);
                postData += string.Format("&eqNr={0}", m_eqNr);
                postData += string.Format("&pcbIssue={0}", m_pcbIssue);
                postData += string.Format("&kernelVersion={0}", m_kernelVersion);
                postData += string.Format("&firmwareVersion={0}", m_firmwareVersion);
                postData += string.Format("&fpgaVersion={0}", m_fpgaVersion);
                byte[] data = encoding.GetBytes(postData);

                SingletonLogger.Logger.Log.Instance.LogMsg(("Trying to connect to " + m_url), SingletonLogger.Logger.Log.Level.DEBUG);
                System.Net.HttpWebRequest myRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(m_url);

                // Set Proxy 
                MelviVik.SystemConfig.SysConfigBusinessLogic m_SysConfigLogic = new MelviVik.SystemConfig.SysConfigBusinessLogic();
                // A proxy is set only when settings exist and are enabled; otherwise the request
                // keeps its default proxy.
                if (m_SysConfigLogic.ProxySetting != null)
                {
                    if (m_SysConfigLogic.ProxySetting.ProxySettingsEnabled)
                    {
                        int myPort;
                        try
                        {
                            // A port that cannot be converted, such as "80a", falls back to 8080.
                            myPort = Convert.ToInt32(m_SysConfigLogic.ProxySetting.Port);
                        }
                        catch
                        {
                            myPort = 8080;
                        }

                        System.Net.WebProxy wp = new System.Net.WebProxy(m_SysConfigLogic.ProxySetting.Address, myPort);
                        myRequest.Proxy = wp;
                        if (m_SysConfigLogic.ProxySetting.AuthenticationEnabled)
                        {
                            // Credentials go onto the proxy assigned just above, so this has to
                            // follow the Proxy assignment.
                            myRequest.Proxy.Credentials = new System.Net.NetworkCredential(m_SysConfigLogic.ProxySetting.UserName, m_SysConfigLogic.ProxySetting.Password, m_SysConfigLogic.ProxySetting.Domain);
                        }
                    }
                }
                
                myRequest.Method = "POST";
                myRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of bytes written below, which here is the
                // same as the body's character count.
                myRequest.ContentLength = data.Length;

                Stream requestStream = myRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                // Closing the request stream completes the body before GetResponse sends it.
                requestStream.Close();

                // GetResponse throws a WebException for error status codes, and the catch below
                // handles that like any other failure.
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)myRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                // StreamReader decodes the reply as UTF-8 unless a byte order mark indicates
                // another encoding.
                StreamReader responseStreamReader = new StreamReader(responseStream);

                Char[] cRead = new Char[256];
                // Reads in chunks of up to 256 characters until Read returns 0; a 600-character
                // reply gives counts of 256, 256 and 88, then 0.
                Int32 count = responseStreamReader.Read(cRead, 0, 256);
                string recvXml = "";

                SingletonLogger.Logger.Log.Instance.LogMsg("WebConnection gathering data", SingletonLogger.Logger.Log.Level.DEBUG);
                while (count > 0)
                {
                    String str = new String(cRead, 0, count);
                    recvXml = recvXml + str;
                    count = responseStreamReader.Read(cRead, 0, 256);
                }

                responseStreamReader.Close();
                responseStream.Close();
                response.Close();

                // Stored only after the whole reply has been read, so a failure partway through
                // leaves m_xml holding its earlier value.
                m_xml = recvXml;

                SingletonLogger.Logger.Log.Instance.LogMsg("WebConnection response received, length: " + m_xml.Length, SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (Exception ex)
            {
                SingletonLogger.Logger.Log.Instance.LogMsg("WebConnection transfer error: " + ex.Message, SingletonLogger.Logger.Log.Level.ERROR);
                // The error is rethrown as a plain Exception carrying only the message, so callers
                // lose the original type, such as WebException, and its stack trace.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Parse all the xml parameter into their respective variables
        /// </summary>
        public void ParseXMLParameters()
        {
            // Needs m_xml to hold a complete reply; null text makes LoadXml throw, and that
            // surfaces through the catch below.
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Keeps the parser from fetching external resources, such as a DTD referenced in
                // the reply.
                doc.XmlResolver = null;
                doc.LoadXml(m_xml);
                // Clearing happens only after LoadXml succeeds, so malformed text leaves the
                // previous values intact; the license number and customer message are not among
                // the cleared fields.
                ClearParameters();

                m_libImagesList = new List<MelviVik.Base_Classes.FTPFile>();
                m_programImagesList = new List<MelviVik.Base_Classes.FTPFile>();

                // Matches only when the document element is named FTPInfo, so any other root
                // leaves the fields cleared and both lists empty; a document has a single root, so
                // this loop runs at most once.
                foreach (System.Xml.XmlNode node in doc.SelectNodes("/FTPInfo"))
                {
                    // Each element is optional, and a missing one keeps the null from
                    // ClearParameters, or for the license the earlier value; the indexer reads
                    // only the first child with each name.
                    if (node["licence_nr"] != null)
                    {
                        m_license = node["licence_nr"].InnerText;
                    }
                    if (node["server"] != null)
                    {
                        m_server = node["server"].InnerText;
                    }
                    if (node["username"] != null)
                    {
                        m_username = node["username"].InnerText;
                    }
                    if (node["passwd"] != null)
                    {
                        m_passwd = node["passwd"].InnerText;
                    }
                    if (node["fpgaPath"] != null)
                    {
                        m_fpgaPath = node["fpgaPath"].InnerText;
                    }
                    if (node["fpgaFileName"] != null)
                    {
                        m_fpgaFilename = node["fpgaFileName"].InnerText;
                    }
                    if (node["kernelPath"] != null)
                    {
                        m_kernelPath = node["kernelPath"].InnerText;
                    }
                    if (node["kernelFileName"] != null)
                    {
                        m_kernelFilename = node["kernelFileName"].InnerText;
                    }
                    if (node["firmwarePath"] != null)
                    {
                        m_firmwarePath = node["firmwarePath"].InnerText;
                    }
                    if (node["firmwareFileName"] != null)
                    {
                        m_firmwareFilename = node["firmwareFileName"].InnerText;
                    }
                    if (node["message"] != null)
                    {
                        m_customerMsg = node["message"].InnerText;
                    }

                    // Selects the document element again, the same FTPInfo node, and walks its
                    // direct children by position.
                    foreach (System.Xml.XmlNode root in doc.SelectNodes("*"))
                    {
                        for (int i = 0; i < root.ChildNodes.Count; i++)
                        {
                            // Every libImage inside a libImages child becomes one FTPFile, even
                            // when it lacks libPath or libFileName; those properties are then left
                            // unset by this loop.
                            if (root.ChildNodes[i].Name == "libImages")
                            {
                                for (int ii = 0; ii < root.ChildNodes[i].ChildNodes.Count; ii++)
                                {
                                    if (root.ChildNodes[i].ChildNodes[ii].Name == "libImage")
                                    {
                                        MelviVik.Base_Classes.FTPFile file = new MelviVik.Base_Classes.FTPFile();

                                        for (int iii = 0; iii < root.ChildNodes[i].ChildNodes[ii].ChildNodes.Count; iii++)
                                        {
                                            // When a libImage holds two libPath children, the
                                            // later one overwrites the earlier.
                                            if (root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].Name == "libPath")
                                            {
                                                file.p_filePath = root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].InnerText;
                                            }
                                            else if (root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].Name == "libFileName")
                                            {
                                                file.p_fileName = root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].InnerText;
                                            }
                                           
                                        }
                                        m_libImagesList.Add(file);
                                    }                                
                                }
                            }

                            // Built the same way as the library list, but from programImage
                            // entries with programPath and programFileName, into the separate
                            // program list.
                            if (root.ChildNodes[i].Name == "programImages")
                            {
                                for (int ii = 0; ii < root.ChildNodes[i].ChildNodes.Count; ii++)
                                {
                                    if (root.ChildNodes[i].ChildNodes[ii].Name == "programImage")
                                    {
                                        MelviVik.Base_Classes.FTPFile file = new MelviVik.Base_Classes.FTPFile();

                                        for (int iii = 0; iii < root.ChildNodes[i].ChildNodes[ii].ChildNodes.Count; iii++)
                                        {
                                            if (root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].Name == "programPath")
                                            {
                                                file.p_filePath = root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].InnerText;
                                            }
                                            else if (root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].Name == "programFileName")
                                            {
                                                file.p_fileName = root.ChildNodes[i].ChildNodes[ii].ChildNodes[iii].InnerText;
                                            }                                        
                                        }
                                        m_programImagesList.Add(file);
                                    }                                
                                }
                            }   
                        }                   
                    }
                }
                // ToString masks the login values, so they stay out of this debug line.
                SingletonLogger.Logger.Log.Instance.LogMsg(("WebConnection xml parameters: " + ToString()), SingletonLogger.Logger.Log.Level.DEBUG);
            }
            catch (Exception ex)
            {
                SingletonLogger.Logger.Log.Instance.LogMsg("WebConnection XML parse error: " + ex.Message, SingletonLogger.Logger.Log.Level.ERROR);
                // XML syntax errors and missing reply text both end here and are rethrown as plain
                // Exceptions.
                throw new Exception(ex.Message);
            }
        }


        public override string ToString()
        {
            // Lists the parsed server and file fields; the username and password always appear as
            // asterisks, and the image lists and customer message are left out.
            string logMsg = "m_license = " + m_license;
            logMsg = logMsg + " m_server = " + m_server;
            logMsg = logMsg + " m_username = ******";
            logMsg = logMsg + " m_passwd = *******";
            logMsg = logMsg + " m_fpgaPath = " + m_fpgaPath;
            logMsg = logMsg + " m_fpgaFilename = " + m_fpgaFilename;
            logMsg = logMsg + " m_kernelPath = " + m_kernelPath;
            logMsg = logMsg + " m_kernelFilename = " + m_kernelFilename;
            logMsg = logMsg + " m_firmwarePath = " + m_firmwarePath;
            logMsg = logMsg + " m_firmwareFilename = " + m_firmwareFilename;

            return logMsg;
        }

        /// <summary>
        /// Clear file parameters
        /// </summary>
        private void ClearParameters()
        {
            // Goes through the setters, which write the backing fields directly; the license
            // number, customer message and image lists are not touched here.
            p_FirmwareFilename = null;
            p_FirmwarePath = null;
            p_KernelFilename = null;
            p_KernelPath = null;
            p_FpgaFilename = null;
            p_FpgaPath = null;
            p_Server = null;
            p_Username = null;
            p_Password = null;
        }
        //
        //properties
        //

        public string p_Server
        {
            // These setters store values without checks; values set before ParseXMLParameters do
            // not survive it, because parsing clears them first.
            get { return m_server; }
            set { m_server = value; }
        }
        public string p_Password
        {
            get { return m_passwd; }
            set { m_passwd = value; }
        }
        public string p_Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        public string p_FirmwarePath
        {
            get { return m_firmwarePath; }
            set { m_firmwarePath = value; }
        }
        public string p_FirmwareFilename
        {
            get { return m_firmwareFilename; }
            set { m_firmwareFilename = value; }
        }

        public string p_KernelPath
        {
            get { return m_kernelPath; }
            set { m_kernelPath = value; }
        }
        public string p_KernelFilename
        {
            get { return m_kernelFilename; }
            set { m_kernelFilename = value; }
        }

        public string p_FpgaPath
        {
            get { return m_fpgaPath; }
            set { m_fpgaPath = value; }
        }
        public string p_FpgaFilename
        {
            get { return m_fpgaFilename; }
            set { m_fpgaFilename = value; }
        }

        public string p_XMLResponse
        {
            // Setting this lets ParseXMLParameters run on supplied text without calling
            // GetXMLFile.
            get { return m_xml; }
            set { m_xml = value; }
        }
        public string p_customerMsg
        {
            // Holds the text of the reply's message element, if any, or a message kept from an
            // earlier parse.
            get { return m_customerMsg; }
            set { m_customerMsg = value; }
        }
        public List<MelviVik.Base_Classes.FTPFile> p_libImageList
        {
            // Returns the list itself rather than a copy, so changes made by callers change this
            // object's state; it is null before the first parse.
            get { return m_libImagesList; }
            set { m_libImagesList = value; } 
        }
        public List<MelviVik.Base_Classes.FTPFile> p_programImageList
        {
            // Same behaviour as p_libImageList, for the program images.
            get { return m_programImagesList; }
            set { m_programImagesList = value; }
        }
    }
}
