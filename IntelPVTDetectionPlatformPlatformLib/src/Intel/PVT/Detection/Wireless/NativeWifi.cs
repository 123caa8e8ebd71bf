/*
 * Declares the Windows native Wi-Fi API entry points used for adapter detection. Callers open a
 * client handle, enumerate interfaces and query each interface's capability. They then free every
 * returned buffer with WlanFreeMemory and close the handle. Each uint result is a Win32 error
 * code, zero on success.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using System.Management;
using System.ServiceProcess;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;
using System.Windows;
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace Intel.PVT.Detection.Wireless
{
    public class NativeWifi
    {
        [DllImport("Wlanapi.dll")]
        static extern public uint WlanOpenHandle(
            [In] uint dwClientVersion,
            [In] IntPtr pReserved,
            [Out] out uint pdwNegotiatedVersion,
            [In, Out]ref IntPtr clientHandle
            );

        [DllImport("Wlanapi")]
        public static extern uint WlanCloseHandle(
            [In]  IntPtr hClientHandle,
            [In]  IntPtr pReserved);

        /// <summary>
        /// The list buffer is allocated by the API and must be released with WlanFreeMemory.
        /// </summary>
        [DllImport("Wlanapi")]
        public static extern uint WlanEnumInterfaces(
            [In] IntPtr hClientHandle,
            [In] IntPtr pReserved,
            [In, Out]ref IntPtr ppInterfaceList);

        /// <summary>
        /// Fills ppCapability with an API-owned buffer for one interface GUID; the caller parses it
        /// and then frees it with WlanFreeMemory.
        /// </summary>
        [DllImport("Wlanapi")]
        public static extern uint WlanGetInterfaceCapability(
            [In] IntPtr hClientHandle,
            ref Guid pInterfaceGuid,
            IntPtr pReserved,
            ref IntPtr ppCapability);

        [DllImport("Wlanapi")]
        public static extern void WlanFreeMemory(
            [In, Out] IntPtr memory);
    }
}
