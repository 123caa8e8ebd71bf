/*
 * Declares the wireless adapter query and the native WLAN types its implementation works with.
 * These are an interface record marshalled from unmanaged memory, the interface state codes, and
 * the PHY type codes with the names that XML serialization writes for them.
 */
using System;
using System.Collections.Generic;
using LOG = Intel.PVT.Common.CommonTools.Constants;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Runtime.InteropServices;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common.CommonTools;
using Intel.PVT.Common;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Wireless
{
    /// <summary>
    /// Wireless API to query wireless adapters and infos
    /// </summary>
    public interface IWirelessApi
    {
        List<WirelessAdapter> GetWirelessAdapters();
    }

    /// <summary>
    /// Uses a sequential Unicode layout: a 16-byte Guid, an inline 256-character WCHAR buffer of
    /// 512 bytes and a four-byte state, 532 bytes per entry; ByValTStr keeps room for the
    /// terminator, so at most 255 characters of the description come through.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WLAN_INTERFACE_INFO
    {

        /// <summary>
        ///  Interface Guid
        /// </summary>
        public Guid InterfaceGuid; // GUID

        /// <summary>
        /// Interface Description
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strInterfaceDescription; // WCHAR[256]

        /// <summary>
        /// Interface State
        /// </summary>
        public WLAN_INTERFACE_STATE isState; // WLAN_INTERFACE_STATE
    } 

    /// <summary>
    /// The values are explicit because isState is marshalled as its raw int.
    /// </summary>
    public enum WLAN_INTERFACE_STATE
    {
        wlan_interface_state_not_ready = 0,
        wlan_interface_state_connected = 1,
        wlan_interface_state_ad_hoc_network_formed = 2,     // First node in an ad hoc network
        wlan_interface_state_disconnecting = 3,
        wlan_interface_state_disconnected = 4,
        wlan_interface_state_associating = 5,
        wlan_interface_state_discovering = 6,
        wlan_interface_state_authenticating = 7
    }

    public enum PHYType
    {

        /// <summary>
        /// XmlEnum makes the serializer write the given text instead of the member name, so Dot11N
        /// appears as 802.11n.
        /// </summary>
        [XmlEnum(Name = "802.11a")]
        Dot11A = (0x00000004),
        [XmlEnum(Name = "802.11b")]
        Dot11B = (0x00000005),
        [XmlEnum(Name = "802.11g")]
        Dot11G = (0x00000006),
        [XmlEnum(Name = "802.11n")]
        Dot11N = (0x00000007),
        [XmlEnum(Name = "802.11ac")]
        Dot11AC = (0x00000008),
        [XmlEnum(Name = "802.11ax")]
        Dot11AX = (0x0000000A),
        [XmlEnum(Name = "Unknown")]
        Unknown = (0x00000000),
        [XmlEnum(Name = "Undefined")]
        Undefined = (0x00000009)
        
    }
}
