/*
 * Declares version queries for wireless, graphics and operating system software, each returning a
 * SoftwareVersion, plus a yes/no check that Wi-Fi is present and enabled.
 */
using System.Management;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.ServiceProcess;
using Intel.PVT.Common.Exceptions.Platform;
using System.Net.NetworkInformation;
using LOG = Intel.PVT.Common.CommonTools.Constants;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface ISoftwareVersion
    {
        SoftwareVersion GetIntelWifiDriverVersion();
        SoftwareVersion GetIntelGraphicsDriverVersion();
        SoftwareVersion GetWirelessDeviceDriverVersion();
        SoftwareVersion GetOsVersion();
        SoftwareVersion GetOsBuildVersion();
        SoftwareVersion GetOsServicePackVersion();
        bool IsWifiPresentAndEnabled();
    }
}
