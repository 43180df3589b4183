/*
 * Caches the application's proxy setting in a static field, stores it as XML in the file that
 * BusinessLogic names, and loads it from that file on the first read.
 */
using System.Xml.Serialization;
using SingletonLogger.Logger;
using NormeDex.Business;

namespace NormeDex.SystemConfig
{
    public class SysConfigBusinessLogic
    {
        private static ProxySetting _proxySetting = null;

        /// <summary>
        /// Set the ProxySetting of the application
        /// </summary>
        public bool SaveProxySetting(ProxySetting setting)
        {
            bool ret = false;

            // A null setting leaves the cache and the file untouched and returns false. Otherwise
            // the file is overwritten; its folder must already exist, because none is created
            // here.
            if (setting != null)
            {
                _proxySetting = setting;

                // Write the config
                XmlSerializer xs = new XmlSerializer(typeof(ProxySetting));
                System.IO.TextWriter f = new System.IO.StreamWriter(BusinessLogic.p_ProxySettingFileName);
                xs.Serialize(f, _proxySetting);
                f.Close();

                ret = true;
            }
            return ret;
        }

        public ProxySetting ProxySetting
        {
            get
            {
                // A read happens only while the cache is empty and only if the file exists;
                // otherwise the cached value, or null, is returned.
                if (_proxySetting == null)
                {
                    // First look for a local file
                    if (System.IO.File.Exists(BusinessLogic.p_ProxySettingFileName))
                    {
                        XmlSerializer xs = null;
                        System.IO.FileStream fs = null;
                        xs = new XmlSerializer(typeof(ProxySetting));
                        fs = new System.IO.FileStream(BusinessLogic.p_ProxySettingFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        _proxySetting = (ProxySetting)xs.Deserialize(fs);
                        fs.Close();

                    }
                }

                return _proxySetting;
            }
        }

    }
}
