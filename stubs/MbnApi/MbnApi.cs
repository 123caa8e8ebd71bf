// Stand-in for the Mobile Broadband API interop assembly (MbnApi, imported from mbnapi.tlb), which
// no package registry serves. It declares only what BroadbandContainer uses: the interface manager
// and its interfaces' capabilities, in the COM layout of mbnapi.h, with the methods after the ones
// used left out. On Windows with the Mobile Broadband service the calls reach it; elsewhere COM
// activation throws, and BroadbandContainer reports no adapters.
using System;
using System.Runtime.InteropServices;

namespace MbnApi
{
    public enum MBN_CELLULAR_CLASS
    {
        MBN_CELLULAR_CLASS_NONE = 0,
        MBN_CELLULAR_CLASS_GSM = 1,
        MBN_CELLULAR_CLASS_CDMA = 2,
    }

    public enum MBN_VOICE_CLASS
    {
        MBN_VOICE_CLASS_NONE = 0,
        MBN_VOICE_CLASS_NO_VOICE = 1,
        MBN_VOICE_CLASS_SEPARATE_VOICE_DATA = 2,
        MBN_VOICE_CLASS_SIMULTANEOUS_VOICE_DATA = 3,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MBN_INTERFACE_CAPS
    {
        public MBN_CELLULAR_CLASS cellularClass;
        public MBN_VOICE_CLASS voiceClass;
        public uint dataClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customDataClass;
        public uint gsmBandClass;
        public uint cdmaBandClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customBandClass;
        public uint smsCaps;
        public uint controlCaps;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceID;
        [MarshalAs(UnmanagedType.BStr)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.BStr)]
        public string model;
        [MarshalAs(UnmanagedType.BStr)]
        public string firmwareInfo;
    }

    [ComImport, Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterface
    {
        string InterfaceID
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        MBN_INTERFACE_CAPS GetInterfaceCapability();
    }

    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceManager
    {
        IMbnInterface GetInterface([In, MarshalAs(UnmanagedType.LPWStr)] string interfaceID);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        Array GetInterfaces();
    }

    /// <summary>
    /// The MbnInterfaceManager coclass (CLSID BDFEE05B-4418-11DD-90ED-001C257CCFF1), seen through
    /// its default interface, as the type library import presents it.
    /// </summary>
    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MbnInterfaceManager : IMbnInterfaceManager
    {
    }
}
