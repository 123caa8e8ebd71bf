/*
 * Finds the WiGig (802.11ad) adapter: the first device of WigigPlatformsTable present on the PCI
 * bus gives the device and subsystem IDs, and the Windows device with that vendor and device in
 * its hardware ID gives the description and driver version. When no known device is on the bus,
 * the result is a default WigigAdapter (IDs 0), which NIC reads as "no WiGig adapter".
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.SetupDi;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using ManagedDriverLib = Intel.PVT.Detection.Driver.DriverLib.ManagedDriverLib;

namespace Intel.PVT.Detection.Platform.PlatformLib.WigigData
{
    public class WigigInfoHW : IWigig
    {
        private const string THIS_MODULE = "WigigInfoHW";

        /// <summary>
        /// Known WiGig controllers, in search order: Wilocity Sparrow (the controller of the Intel
        /// Tri-Band Wireless-AD 18260/18265), Wilocity Marlon and Qualcomm Talyn.
        /// </summary>
        private readonly List<WigigPlatformData> _wigigPlatformsTable = new List<WigigPlatformData>
        {
            new WigigPlatformData(0x1AE9, 0x0310),
            new WigigPlatformData(0x1AE9, 0x0302),
            new WigigPlatformData(0x17CB, 0x1201)
        };

        public IEnumerable<WigigPlatformData> WigigPlatformsTable
        {
            get { return _wigigPlatformsTable; }
        }

        public WigigAdapter GetWigigAdapter()
        {
            IPciExEnumerator pciExEnumerator = new PciExEnumeratorHw(new PciExpressCfgHw(ManagedDriverLib.Instance));
            pciExEnumerator.ReEnumerate();

            foreach (WigigPlatformData platform in _wigigPlatformsTable)
            {
                PciExDevice pciExDevice = pciExEnumerator.FindDevice(platform.VendorID, platform.DeviceID);
                if (pciExDevice == null)
                    continue;

                string description = string.Empty;
                string driverVersion = string.Empty;
                List<Device> devices = Device.GetDevicesMatchingHwId(string.Format("VEN_{0:X4}&DEV_{1:X4}", platform.VendorID, platform.DeviceID));
                if (devices.Count > 0)
                {
                    description = devices[0].GetDescription();
                    driverVersion = devices[0].GetDriverVersion();
                }
                Logger.Write(string.Format("WiGig device {0:X4}:{1:X4} [{2}]", platform.VendorID, platform.DeviceID, description), THIS_MODULE, 3);
                return new WigigAdapter(pciExDevice.DeviceID, pciExDevice.SubsystemId, description, driverVersion);
            }
            return new WigigAdapter();
        }
    }
}
