using System;
using System.Collections;
using MelviVik.Business;
using System.Xml;
using System.IO;
using SingletonLogger.Logger;

namespace MelviVik.XML
{
    /// <summary>
    /// Base class for reading and writing the program's XML files.
    /// </summary>
    public class XML
    {
        /// <summary>
        /// The file name of the XML file.
        /// Loading and saving the XML from/to this file.
        /// </summary>
        private string m_configFileName = Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "default.xml");
        /// <summary>
        /// An XML string instead of a filename.
        /// </summary>
        private string m_xmlStream = "";
        /// <summary>
        /// The name of the root element.
        /// </summary>
        protected string m_rootElement = "UltraWaveAnalysisConfiguration";
        protected string m_serialNr = "1234567890";
        protected string m_additionalNote = "Global configuration parameters";

        protected XmlDocument m_xmlDoc = new XmlDocument();

        public XML()
        { }
        public XML(string filename)
        {
            m_configFileName = filename;
            m_additionalNote = "XML Object created to read parameters.";
        }
        public XML(string filename, string root)
        {
            m_configFileName = filename;
            m_rootElement = root;
        }

        public XML(string filename, string root, string xmlStream)
        {
            m_xmlStream = xmlStream;
            m_configFileName = filename;
            m_rootElement = root;
        }

        /// <summary>
        /// Create new xml document if no information is stored yet or
        /// open existing xml document. 
        /// </summary>
        public virtual void OpenDocument()
        {
            try
            {
                if (m_configFileName != null)
                {
                    m_xmlDoc.Load(m_configFileName);
                    Log.Instance.LogMsg("Opening XML config file " + m_configFileName,
                        SingletonLogger.Logger.Log.Level.DEBUG);
                }
                else
                {
                    m_xmlDoc.LoadXml(m_xmlStream);
                    Log.Instance.LogMsg("Opening XML stream.", SingletonLogger.Logger.Log.Level.DEBUG);
                }
            }
            catch (DirectoryNotFoundException dne)
            {
                Log.Instance.LogMsg("XML config file " + m_configFileName + "not found, creating new file\n" 
                    + dne.Message, Log.Level.WARNING);
                m_xmlDoc = new XmlDocument();
                this.CreateNewXML();
            }
            catch (FileNotFoundException)
            {
                Log.Instance.LogMsg("XML config file " + m_configFileName + "not found, creating new file", Log.Level.WARNING);
                m_xmlDoc = new XmlDocument();
                this.CreateNewXML();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Cannot open XML document.\n" + ex.Message, Log.Level.WARNING);
            }
        }

        /// <summary>
        /// Read an element within an element
        /// <element></element>
        ///   <subelement><name value></name></subelement>
        /// </summary>
        /// <param name="xmlNode">The element to read from.</param>
        /// <param name="name">The value to look for.</param>
        /// <returns></returns>
        private string ReadInElement(XmlNode xmlNode, string name)
        {
            string strReturn = null;

            try
            {
                foreach (XmlNode xNode in xmlNode)
                {
                    // if not a selected element, just try again
                    if (xNode.NodeType == XmlNodeType.Element &&
                        xNode.LocalName.Equals(name))
                    {
                        strReturn = xNode.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadInElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
            return strReturn;
        }

        /// <summary>
        /// Read an element within an element
        /// <element></element>
        ///   <subelement><name value></name></subelement>
        /// </summary>
        /// <param name="xmlNode">The element to read from.</param>
        /// <param name="name">The value to look for.</param>
        /// <returns></returns>
        private Hashtable ReadSomeInElement(XmlNode xmlNode, string name)
        {
            Hashtable rtHash = new Hashtable();

            try
            {
                foreach (XmlNode xNode in xmlNode)
                {
                    // if not a selected element, just try again
                    if (xNode.NodeType == XmlNodeType.Element &&
                        xNode.LocalName.Equals(name))
                    {
                        rtHash.Add(xNode.InnerXml, xNode.InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadInElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
            return rtHash;
        }

        /// <summary>
        /// Read an element within the root element.
        /// </summary>
        /// <param name="element">The element name.</param>
        /// <param name="name">Name of a variable within the element.</param>
        /// <returns>A value of a variable.</returns>
        protected string ReadSubElement(string element, string name)
        {
            XmlElement xmlRoot = m_xmlDoc.DocumentElement;
            string strReturn = null;

            try
            {
                foreach (XmlNode xNode in xmlRoot)
                {
                    // if not a selected element, just try again
                    if (xNode.LocalName.Equals(element))
                    {
                        strReturn = ReadInElement(xNode, name);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadSubElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
            return strReturn;
        }

        /// <summary>
        /// Read an element within the root element.
        /// </summary>
        /// <param name="element">The element name.</param>
        /// <param name="name">Name of a variable within the element.</param>
        /// <returns>A value of a variable.</returns>
        protected Hashtable ReadSubElements(string element, string name)
        {    
            XmlElement xmlRoot = m_xmlDoc.DocumentElement;
            Hashtable retHash = null;

            try
            {
                foreach (XmlNode xNode in xmlRoot)
                {
                    // if not a selected element, just try again
                    if (xNode.LocalName.Equals(element))
                    {
                        retHash = ReadSomeInElement(xNode, name);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadSubElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
            return retHash;
        }

        /// <summary>
        /// Read an element within the root element.
        /// DEFAULT DOCUMENT STRUCTURE:
        /// //UltraWaveAnalysisConfiguration/DeviceConnections/COMM/ParamName=Value
        /// </summary>
        /// <param name="element">The element name.</param>
        /// <returns>The value of the element.</returns>
        protected string ReadElement(string element)
        {
            XmlElement xmlRoot = m_xmlDoc.DocumentElement;
            string strReturn = null;

            try
            {
                foreach (XmlNode xNode in xmlRoot)
                {
                    // if not a selected element, just try again
                    if (xNode.LocalName.Equals(element))
                    {
                        strReturn = xNode.InnerXml;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
            return strReturn;
        }

        /// <summary>
        /// Write a value into a named element within an element and save the document.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void WriteInElement(XmlNode xmlNode, string name, string value)
        {
            bool bCreated = false;

            try
            {
                foreach (XmlNode xNode in xmlNode)
                {
                    // if not a selected element, just try again
                    if (xNode.NodeType == XmlNodeType.Element &&
                        xNode.LocalName.Equals(name))
                    {
                        xNode.InnerText = value;
                        bCreated = true;
                    }
                }
                if (bCreated == false)
                {
                    XmlElement xmlElement = m_xmlDoc.CreateElement(name);
                    xmlElement.InnerText = value;
                    xmlNode.InsertAfter(xmlElement, xmlNode.LastChild);
                }

                if (m_configFileName != null)
                    m_xmlDoc.Save(m_configFileName);
                else
                    m_xmlStream = this.ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteInElement: " + ex.Message, Log.Level.ERR);
#if (!VC_60 && !Compact_Framework)
                throw new Exception(ex.Message);
#endif
            }
        }

        /// <summary>
        /// Write an element within the root element.
        /// </summary>
        /// <param name="elementName">The element name.</param>
        /// <param name="name">Name of a variable within the element.</param>
        /// <param name="value">A value of a variable.</param>
        protected void WriteSubElement(string elementName, string name, string value)
        {
            try
            {
                XmlElement xmlRoot = m_xmlDoc.DocumentElement;

                XmlNode xmlNode = m_xmlDoc.SelectSingleNode(this.m_rootElement);
                XmlNode xmlElement = xmlNode.SelectSingleNode(elementName);

                // if the element is not yet present in the xml file
                if (xmlElement == null)
                {
                    XmlElement newElement = m_xmlDoc.CreateElement(elementName);
                    xmlRoot.InsertAfter(newElement, xmlRoot.LastChild);
                }
                xmlElement = xmlNode.SelectSingleNode(elementName);
                WriteInElement(xmlElement, name, value);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteSubElement: " + ex.Message, Log.Level.ERR);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Write an element within the root element.
        /// </summary>
        /// <param name="elementName">The element name.</param>
        /// <param name="value">A value of an element.</param>
        protected void WriteElement(string elementName, string value)
        {
            try
            {
                XmlElement xmlRoot = m_xmlDoc.DocumentElement;

                // try to find the element
                XmlNode xmlNode = xmlRoot.SelectSingleNode(elementName);

                // if the element is not yet present in the xml file
                if (xmlNode == null)
                {
                    XmlElement newElement = m_xmlDoc.CreateElement(elementName);
                    xmlRoot.InsertAfter(newElement, xmlRoot.LastChild);
                    xmlNode = newElement;
                }
                xmlNode.InnerXml = value;

                if (m_configFileName != null)
                    m_xmlDoc.Save(m_configFileName);
                else
                    m_xmlStream = this.ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteSubElement: " + ex.Message, Log.Level.ERR);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Creates a new base XML file with elements at least: 
        /// XML version string and the default root element. 
        /// </summary>
        protected virtual void CreateNewXML()
        {
            string msg = "new XML header: ";

            try
            {
                XmlDeclaration xmldecl;
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(xmldecl);

                XmlElement root = m_xmlDoc.CreateElement(m_rootElement);
                m_xmlDoc.AppendChild(root);

                if (m_configFileName != null)
                {
                    if (!Directory.Exists(this.m_configFileName))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(this.m_configFileName));
                    }
                    m_xmlDoc.Save(m_configFileName);
                }
                else
                    m_xmlStream = this.ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in CreateNewXML (" + msg + "): " + ex.Message, Log.Level.ERR);
                throw new Exception(ex.Message);
            }

            Log.Instance.LogMsg(msg, Log.Level.WARNING);
        }

        public string p_FileName
        {
            get { return this.m_configFileName; }
            set { m_configFileName = value; }
        }

        public string p_XMLStream
        {
            get { return this.m_xmlStream; }
            set { m_xmlStream = value; }
        }

        public override string ToString()
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(sw);

            this.m_xmlDoc.WriteTo(xmlWriter);
            return sw.ToString();
        }
    }
}
