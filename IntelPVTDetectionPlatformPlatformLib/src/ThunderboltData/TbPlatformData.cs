/*
 * Holds one PCI match entry for TbHw's table: the vendor, device and class values used in the bus
 * search. HeaderType is stored but TbHw never reads it.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData
{
    public class TbPlatformData
    {
        public ushort VendorID { get; set; }

        public ushort DeviceID { get; set; }

        public uint ClassInfo { get; set; }

        public ushort HeaderType { get; set; }

        public TbPlatformData(ushort vendorID, ushort deviceID, uint classCode, ushort headerType)
        {
            VendorID = vendorID;
            DeviceID = deviceID;
            ClassInfo = classCode;
            HeaderType = headerType;
        }
    }
}
