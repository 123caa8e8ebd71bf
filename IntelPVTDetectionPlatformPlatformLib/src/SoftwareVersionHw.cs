/*
 * Reads software versions from Windows: the Intel Wi-Fi, wireless and Intel graphics driver
 * versions from the signed-driver list in WMI, and the OS version, build and service pack from
 * Win32_OperatingSystem. Each getter returns a SoftwareVersion whose Description is one of the key
 * constants below; SoftwareVersionSim looks recorded entries up by the same keys. When the
 * software is not found, or WMI cannot be queried, the failure is logged and Version is null,
 * which the callers report as "not present".
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class SoftwareVersionHw : ISoftwareVersion
    {
        private const string THIS_MODULE = "SoftwareVersionHw";
        private const string WMI_SCOPE = @"root\CIMV2";

        #region Description keys
        public const string IntelWifiDriverVersion = "IntelWifiDriverVersion";
        public const string IntelGraphicsDriverVersion = "IntelGraphicsDriverVersion";
        public const string WirelessDeviceDriverVersion = "WirelessDeviceDriverVersion";
        public const string OsVersionString = "OsVersionString";
        public const string OsBuildVersion = "OsBuildVersion";
        public const string OsServicePackVersion = "OsServicePackVersion";
        #endregion

        public SoftwareVersion GetIntelWifiDriverVersion()
        {
            return new SoftwareVersion(IntelWifiDriverVersion, GetWirelessDriverVersion(true));
        }

        public SoftwareVersion GetIntelGraphicsDriverVersion()
        {
            return new SoftwareVersion(IntelGraphicsDriverVersion,
                GetDriverVersion("DISPLAY", d => d["Manufacturer"] != null && d["Manufacturer"].ToString().Contains("Intel")));
        }

        public SoftwareVersion GetWirelessDeviceDriverVersion()
        {
            return new SoftwareVersion(WirelessDeviceDriverVersion, GetWirelessDriverVersion(false));
        }

        public SoftwareVersion GetOsVersion()
        {
            return new SoftwareVersion(OsVersionString, GetOperatingSystemProperty("Version"));
        }

        public SoftwareVersion GetOsBuildVersion()
        {
            return new SoftwareVersion(OsBuildVersion, GetOperatingSystemProperty("BuildNumber"));
        }

        public SoftwareVersion GetOsServicePackVersion()
        {
            return new SoftwareVersion(OsServicePackVersion, GetOperatingSystemProperty("ServicePackMajorVersion"));
        }

        /// <summary>
        /// True when Windows lists an 802.11 network interface; a disabled adapter is not listed.
        /// </summary>
        public bool IsWifiPresentAndEnabled()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            }
            catch (Exception e)
            {
                Logger.Write("Unable to list network interfaces: " + e.Message, THIS_MODULE, 1);
                return false;
            }
        }

        /// <summary>
        /// Finds the first 802.11 interface (an Intel one when intelOnly) and returns the version
        /// of the network driver whose device name equals the interface description.
        /// </summary>
        private static string GetWirelessDriverVersion(bool intelOnly)
        {
            try
            {
                NetworkInterface wifi = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                    n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && (!intelOnly || n.Description.Contains("Intel")));
                if (wifi == null)
                {
                    Logger.Write("No wireless interface found", THIS_MODULE, 3);
                    return null;
                }
                return GetDriverVersion("NET", d => wifi.Description.Equals(d["DeviceName"]));
            }
            catch (Exception e)
            {
                Logger.Write("Unable to list network interfaces: " + e.Message, THIS_MODULE, 1);
                return null;
            }
        }

        /// <summary>
        /// DriverVersion of the first Win32_PnPSignedDriver of the device class that matches, or
        /// null.
        /// </summary>
        private static string GetDriverVersion(string deviceClass, Func<ManagementBaseObject, bool> match)
        {
            try
            {
                var drivers = WmiHelper.QueryWmi(WMI_SCOPE,
                    string.Format("SELECT DeviceName, DriverVersion, Manufacturer FROM Win32_PnPSignedDriver WHERE DeviceClass = '{0}'", deviceClass));
                ManagementBaseObject driver = drivers.Cast<ManagementBaseObject>().FirstOrDefault(match);
                if (driver != null && driver["DriverVersion"] != null)
                    return driver["DriverVersion"].ToString();
                Logger.Write(string.Format("No {0} driver found", deviceClass), THIS_MODULE, 3);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Unable to query {0} drivers: {1}", deviceClass, e.Message), THIS_MODULE, 1);
            }
            return null;
        }

        private static string GetOperatingSystemProperty(string name)
        {
            try
            {
                foreach (ManagementBaseObject os in WmiHelper.QueryWmi(WMI_SCOPE, "SELECT " + name + " FROM Win32_OperatingSystem"))
                {
                    if (os[name] != null)
                        return os[name].ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Unable to read Win32_OperatingSystem.{0}: {1}", name, e.Message), THIS_MODULE, 1);
            }
            return null;
        }
    }
}
