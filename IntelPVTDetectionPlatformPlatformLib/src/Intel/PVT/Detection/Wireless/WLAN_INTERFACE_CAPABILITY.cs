/*
 * Parses the capability buffer from WlanGetInterfaceCapability by reading 4-byte values at
 * increasing offsets: five fixed fields, then one PHY type per supported PHY. PHY values not
 * defined in PHYType are logged and replaced with UNKNOWN_ENUM, so later casts to PHYType see 9 in
 * their place. A null pointer yields zeroed fields and an empty PHY array.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;

namespace Intel.PVT.Detection.Wireless
{
    public struct WLAN_INTERFACE_CAPABILITY
    {
        public int interfaceType;
        public Boolean bDot11DSupported;
        public int dwMaxDesiredSsidListSize;
        public int dwMaxDesiredBssidListSize;
        public int dwNumberOSupportedPhys;
        public int[] dot11PhyTypes;

        private const int UNKNOWN_ENUM = 9;

        public WLAN_INTERFACE_CAPABILITY(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {

                int offset = 0;
                interfaceType = Marshal.ReadInt32(ptr, offset);
                offset += 4;
                // Any nonzero 32-bit value counts as true.
                bDot11DSupported = Marshal.ReadInt32(ptr, offset) == 0 ? false : true;
                offset += 4;
                dwMaxDesiredSsidListSize = Marshal.ReadInt32(ptr, offset);
                offset += 4;
                dwMaxDesiredBssidListSize = Marshal.ReadInt32(ptr, offset);
                offset += 4;
                dwNumberOSupportedPhys = Marshal.ReadInt32(ptr, offset);
                offset += 4;
                // PHY entries start at offset 20, one per 4 bytes, so the third sits at offset 28;
                // a count of 0 gives an empty array.
                dot11PhyTypes = new int[dwNumberOSupportedPhys];

                for (int i = 0; i < dwNumberOSupportedPhys; i++)
                {
                    dot11PhyTypes[i] = Marshal.ReadInt32(ptr, offset);

                    if (!Enum.IsDefined(typeof(PHYType), dot11PhyTypes[i]))
                    {
                        Logger.Write(string.Format("Unknown PHY protocol: {0}", dot11PhyTypes[i]), "WirelessAdapter", (int)LogLevel.Info);
                        dot11PhyTypes[i] = UNKNOWN_ENUM;
                    }
                    offset += 4;
                }
            }
            else
            {
                interfaceType = 0;
                // Boolean.FalseString is "False" and string == compares case-sensitively, so this
                // sets false.
                bDot11DSupported = Boolean.FalseString == "false";
                dwMaxDesiredSsidListSize = 0;
                dwMaxDesiredBssidListSize = 0;
                dwNumberOSupportedPhys = 0;
                dot11PhyTypes = new int[0];
            }
        }
    }
}
