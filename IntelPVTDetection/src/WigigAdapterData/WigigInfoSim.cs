/*
 * Builds a WiGig adapter from simulated PCI Express data. The hardware class's table of known
 * WiGig platforms decides which device to look for. The simulation input supplies only the
 * description and driver version.
 */
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.WigigData;

namespace Intel.PVT.Detection.WigigAdapterData
{
    public class WigigInfoSim : IWigig
    {
        private readonly WigigAdapter _wigigInfo;
        /// <summary>
        /// The first adapter built by this instance is returned by it for the rest of its
        /// lifetime.
        /// </summary>
        private WigigAdapter _adapter = null;

        private readonly WigigInfoHW _wigigInfoHw = new WigigInfoHW();

        public WigigInfoSim(WigigAdapter wigigInfo)
        {
            _wigigInfo = wigigInfo;
        }

        public WigigAdapter GetWigigAdapter()
        {
            if (_adapter == null)
            {
                var pciEx = new PciExEnumeratorSim();

                var description = _wigigInfo.Description ?? @"Unknown";
                var driverVer = _wigigInfo.DriverVersion ?? @"Unknown";

                // Go through all known WiGig devices and see if we get a match.
                foreach (WigigPlatformData wigigPlatform in _wigigInfoHw.WigigPlatformsTable)
                {
                    PciExDevice pciExDevice;
                    // The first table entry whose vendor and device IDs are found wins. The
                    // adapter takes its device and subsystem IDs from the found PCIe device, and
                    // missing input strings appear as "Unknown".
                    if ((pciExDevice = pciEx.FindDevice(wigigPlatform.VendorID, wigigPlatform.DeviceID)) != null)
                    {
                        return _adapter = new WigigAdapter(pciExDevice.DeviceID, pciExDevice.SubsystemId, description, driverVer);
                    }
                }
                // No match yields a default WigigAdapter, which is cached as well.
                return _adapter = new WigigAdapter();
            }
            else
            {
                return _adapter;
            }
        }
    }
}
