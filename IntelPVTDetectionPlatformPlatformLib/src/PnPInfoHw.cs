/*
 * Reads the Plug and Play devices Windows knows (Win32_PnPEntity): device instance ID, name,
 * manufacturer and status. IsPnpDevicePresent is the same test PnPInfoSim makes on a recording: a
 * case-sensitive substring of a device ID. A WMI failure reaches the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Intel.PVT.Common;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class PnPInfoHw : IPnPApi
    {
        public List<PnPInfo> GetPnPInfoList()
        {
            var list = new List<PnPInfo>();
            foreach (ManagementBaseObject entity in WmiHelper.QueryWmi(@"root\CIMV2",
                "SELECT DeviceID, Name, Manufacturer, Status FROM Win32_PnPEntity"))
            {
                list.Add(new PnPInfo((string)entity["DeviceID"], (string)entity["Name"],
                    (string)entity["Manufacturer"], (string)entity["Status"]));
            }
            return list;
        }

        public bool IsPnpDevicePresent(string deviceName)
        {
            return GetPnPInfoList().Any(p => p.DeviceId != null && p.DeviceId.Contains(deviceName));
        }
    }
}
