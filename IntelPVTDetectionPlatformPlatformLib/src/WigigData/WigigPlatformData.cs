/*
 * Holds one PCI match entry for WigigInfoHW's table of known WiGig devices: the vendor and device
 * IDs used in the bus search.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.WigigData
{
    public class WigigPlatformData
    {
        public ushort VendorID { get; set; }

        public ushort DeviceID { get; set; }

        public WigigPlatformData(ushort vendorID, ushort deviceID)
        {
            VendorID = vendorID;
            DeviceID = deviceID;
        }
    }
}
