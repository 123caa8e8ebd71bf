/*
 * Windows and Intel MEI identifiers shared by the platform library: the HECI client GUIDs the ME
 * commands are sent to, the network adapter device class, the bus type GUIDs of wdmguid.h, and a
 * Win32 error code.
 */
using System;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public static class WinConstants
    {
        /// <summary>
        /// ME client of the AMT Port Transport Host Interface (AMTHI).
        /// </summary>
        public static readonly Guid HECI_PTHI = new Guid("12F80028-B4B7-4B2D-ACA8-46E0FF65814C");

        /// <summary>
        /// ME firmware update client.
        /// </summary>
        public static readonly Guid HECI_FWU = new Guid("309DCDE8-CCB1-4062-8F78-600115A34327");

        /// <summary>
        /// ME client that answers NFC information queries (the interface version).
        /// </summary>
        public static readonly Guid HECI_NFC_INFO = new Guid("D2DE1625-382D-417D-48A4-EFABBA8A1206");

        /// <summary>
        /// GUID_NDIS_LAN_CLASS: the device interface class of network adapters.
        /// </summary>
        public static readonly Guid NDIS_LAN_CLASS = new Guid("AD498944-762F-11D0-8DCB-00C04FC3358C");

        /// <summary>
        /// GUID_BUS_TYPE_PCI
        /// </summary>
        public static readonly Guid GUID_BUS_TYPE_PCI2 = new Guid("C8EBDFB0-B510-11D0-80E5-00A0C92542E3");

        /// <summary>
        /// GUID_BUS_TYPE_USB
        /// </summary>
        public static readonly Guid GUID_BUS_TYPE_USB = new Guid("9D7DEBBC-C85D-11D1-9EB4-006008C3A19A");

        public const int ERROR_INVALID_DATA = 13;
    }
}
