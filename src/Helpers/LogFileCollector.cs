/*
 * Gathers facts about this machine into a string dictionary: platform, BIOS serial number, machine
 * name and OS version. The serial comes from a WMI query of Win32_BIOS, and any failure there is
 * logged and turned into an empty string, so the dictionary has all four keys.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;

namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// Facts about this machine that are reported with the login. GetOSInfo does not use the
    /// folder given.
    /// </summary>
    class LogFileCollector
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LogFileCollector(string path)
        {
        }

        /// <summary>
        /// platform, deviceSN (the BIOS serial number), deviceName and osVersion.
        /// </summary>
        public Dictionary<string, string> GetOSInfo()
        {
            return new Dictionary<string, string>
            {
                { "platform", "Windows" },
                { "deviceSN", GetSerialNumber() },
                { "deviceName", Environment.MachineName },
                { "osVersion", Environment.OSVersion.VersionString }
            };
        }

        private static string GetSerialNumber()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject bios in searcher.Get())
                    {
                        // Only the first BIOS row is used. Convert.ToString turns a null value
                        // into empty text, so Trim does not throw.
                        return Convert.ToString(bios["SerialNumber"]).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to read the BIOS serial number: {0}", e.Message);
            }
            // Reached when the query throws or returns no rows.
            return "";
        }
    }
}
