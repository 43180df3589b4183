/*
 * Lists the .NET Framework versions recorded in the Windows registry as display strings, read from
 * the subkeys of the NDP setup key under HKEY_LOCAL_MACHINE. Each version key is handled by a
 * switch on its name, and the gathered strings are sorted. An exception outside the per-key
 * fallback becomes one message entry, so the method returns a list rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace GARRALIA.SharedClasses
{
    public class DotNetVersionInfo
    {
        #region public methods

        /// <summary>
        /// Get names of currently installed .NET framework versions from windows registry
        /// See http://stackoverflow.com/questions/3487267/get-a-list-of-installed-net-versions-in-c-sharp for background
        /// </summary>
        /// <returns>List of strings describing .NET framework versions</returns>
        public static List<String> GetInstalledDotNetFrameworks()
        {
            List<string> retVal = new List<string>();
            try
            {
                string keyName = string.Empty;
                string keyValue = string.Empty;
                // Only subkey names that start with "v" and a digit are kept; if the NDP key is
                // missing, OpenSubKey yields null and the resulting exception lands in the outer
                // catch.
                IEnumerable<string> names;
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                    names = ndpKey.GetSubKeyNames()
                        .Where(keyname => Regex.IsMatch(keyname, @"^v\d"));
                foreach (string versionName in names)
                {
                    switch (versionName)
                    {
                        // Skipped; continue here moves on to the next version name, not just out
                        // of the switch.
                        case "v4.0":
                            continue; 
                        // Each subkey adds one entry, so a Version value V under subkey S becomes
                        // "V (S)"; a missing Version value here is not caught locally and ends the
                        // whole scan.
                        case "v4":
                            keyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + versionName;
                            string[] subKeyNames;
                            using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(keyName))
                                subKeyNames = versionKey.GetSubKeyNames();
                            foreach (string subKeyName in subKeyNames)
                            {
                                keyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + versionName + @"\" + subKeyName;
                                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(keyName))
                                    keyValue = subKey.GetValue("Version").ToString();
                                keyValue = string.Format("{0} ({1})", keyValue, subKeyName);
                                retVal.Add(keyValue); 
                            }
                            break;
                        // Added by its key name alone, with no Version value read.
                        case "v1.1.4322":
                            retVal.Add(versionName);
                            break;
                        // If the key or its Version value is missing, the exception is caught
                        // here, "unknown version (name)" is added and the loop goes on.
                        default:
                            try
                            {
                                keyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + versionName;
                                using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(keyName))
                                    keyValue = versionKey.GetValue("Version").ToString();
                                retVal.Add(keyValue);
                            }
                            catch (Exception)
                            {
                                retVal.Add("unknown version (" + versionName + ")");
                            }
                            break;
                    }
                }
                retVal.Sort();
            }
            catch (Exception ex)
            {
                // The message is cut to at most 30 characters: a 50-character message keeps its
                // first 30, and a 12-character one stays whole. Entries gathered before the
                // exception stay in the list, unsorted.
                retVal.Add("exception during check (" + ex.Message.Substring(0, Math.Min(30, ex.Message.Length)) + "..)");
            }
            return retVal;
        }

        #endregion
    }
}
