/*
 * Holds proxy connection settings as auto-properties: address and port as strings, credentials
 * with a domain, and two enable flags.
 */
namespace NormeDex.SystemConfig
{
    public class ProxySetting
    {
        public string Address { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool AuthenticationEnabled { get; set; }
        public bool ProxySettingsEnabled { get; set; }

        public ProxySetting() { }
    }
}
