/*
 * Copies the interface list returned by WlanEnumInterfaces into managed memory. It reads the
 * header, then marshals each entry from its computed address, since the native variable-length
 * array cannot be marshaled as one structure. A null pointer yields an empty list.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.PVT.Detection.Wireless
{
    public struct WLAN_INTERFACE_INFO_LIST
    {
        public int dwNumberOfItems;
        public int dwIndex;
        public WLAN_INTERFACE_INFO[] InterfaceInfo;

        public WLAN_INTERFACE_INFO_LIST(IntPtr pList)
        {
            // The first 8 bytes are the NumberOfItems (DWORD) and Index (DWORD).
            // The list starts at offset 8.

            if (pList != IntPtr.Zero)
            {
                dwNumberOfItems = Marshal.ReadInt32(pList, 0);
                dwIndex = Marshal.ReadInt32(pList, 4);

                InterfaceInfo = new WLAN_INTERFACE_INFO[dwNumberOfItems];

                for (int i = 0; i < dwNumberOfItems; i++)
                {
                    // Each native entry is 532 bytes: a 16-byte GUID, a 256-character UTF-16
                    // description (512 bytes) and a 4-byte state, so item 2 starts at pList + 8 +
                    // 1064.
                    IntPtr pItemList = new System.IntPtr(pList.ToInt64() + (i * 532) + 8);
                    WLAN_INTERFACE_INFO wii = new WLAN_INTERFACE_INFO();
                    wii = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(pItemList, typeof(WLAN_INTERFACE_INFO));
                    InterfaceInfo[i] = wii;
                }
            }
            else
            {
                dwNumberOfItems = 0;
                dwIndex = 0;
                InterfaceInfo = new WLAN_INTERFACE_INFO[0];
            }
        }
    }
}
