/*
 * Keeps proxy and options settings in static fields and stores each set as XML, using
 * XmlSerializer, in a file whose path BusinessLogic supplies. Saving replaces the cached object
 * and rewrites its file. Reading returns the cached object and loads it from the file only while
 * the cache is still empty. Because the cache fields are static, every SysConfigBusinessLogic
 * instance in the process shares the same settings.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MelviVik.Business;

namespace MelviVik.SystemConfig
{
    /// <summary>
    /// Plain data holder for the XML file; XmlSerializer maps each public read-write property, so a
    /// property added here is saved and loaded with no other change.
    /// </summary>
    public class ProxySetting
    {
        public string Address { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public Boolean AuthenticationEnabled { get; set; }
        public Boolean ProxySettingsEnabled { get; set; }
    }

    public class OptionsSetting
    {
        public Boolean ForceUpdate { get; set; }
    }

    public class SysConfigBusinessLogic
    {
        #region Private Vars
        /// <summary>
        /// These process-wide caches stay null until a setting is saved or is first read from a
        /// file that exists.
        /// </summary>
        private static ProxySetting _proxySetting;
        private static OptionsSetting _optionsSetting;
        #endregion

        #region Proxy Settings
        /// <summary>
        /// A null setting returns false and writes nothing. Otherwise the setting is cached, the
        /// target folder is created if needed, the XML file is overwritten and true is returned. A
        /// write failure throws after the cache has already been replaced.
        /// </summary>
        public bool SaveProxySetting(ProxySetting setting)
        {
            bool result = false;
            if (setting != null)
            {
                _proxySetting = setting;
                //now save to XML
                XmlSerializer xmlSer = new XmlSerializer(typeof(ProxySetting));
                Directory.CreateDirectory(Path.GetDirectoryName(BusinessLogic.p_ProxySettingFileName));
                TextWriter textWriter = new StreamWriter(BusinessLogic.p_ProxySettingFileName);
                xmlSer.Serialize(textWriter, _proxySetting);
                textWriter.Close();
                result = true;
            }
            return result;
        }

        public ProxySetting ProxySetting
        {
            get
            {
                // The file is read only while the cache is empty, so after a load or a save it is
                // not read again; with no cache and no file the getter returns null.
                if (_proxySetting == null && File.Exists(BusinessLogic.p_ProxySettingFileName))
                {
                    FileStream fs = null;
                    XmlSerializer xmlSer = new XmlSerializer(typeof(ProxySetting));
                    fs = new FileStream(BusinessLogic.p_ProxySettingFileName, FileMode.Open, FileAccess.Read);
                    try
                    {
                        _proxySetting = (ProxySetting)xmlSer.Deserialize(fs);
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
                return _proxySetting;
            }
        }
        #endregion

        #region Options Settings
        public bool SaveOptionsSetting(OptionsSetting setting)
        {
            bool result = false;
            if (setting != null)
            {
                _optionsSetting = setting;
                //now save to XML
                XmlSerializer xmlSer = new XmlSerializer(typeof(OptionsSetting));
                Directory.CreateDirectory(Path.GetDirectoryName(BusinessLogic.p_OptionsSettingFileName));
                TextWriter textWriter = new StreamWriter(BusinessLogic.p_OptionsSettingFileName);
                xmlSer.Serialize(textWriter, _optionsSetting);
                textWriter.Close();
                result = true;
            }
            return result;
        }

        public OptionsSetting OptionsSetting
        {
            get
            {
                if (_optionsSetting == null && File.Exists(BusinessLogic.p_OptionsSettingFileName))
                {
                    FileStream fs = null;
                    XmlSerializer xmlSer = new XmlSerializer(typeof(OptionsSetting));
                    fs = new FileStream(BusinessLogic.p_OptionsSettingFileName, FileMode.Open, FileAccess.Read);
                    try
                    {
                        _optionsSetting = (OptionsSetting)xmlSer.Deserialize(fs);
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
                return _optionsSetting;
            }
        }
        #endregion  
    }
}
