/*
 * Produces the list of wireless adapters, first through the native Wi-Fi API and, when that yields
 * none, through a WMI scan of network adapters. The native path checks that a WLAN service runs,
 * opens a client handle and enumerates interfaces. It then parses each interface's capability into
 * PHY types and looks up the maker and PnP device ID in WMI by matching the interface description
 * to the adapter name. Any failure there is logged and turned into an empty list, which sends
 * control to the WMI path. The result is kept in a static field shared by all instances, so it is
 * computed once until Reset or the list-taking constructor replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class WirelessAdapterDetector : IWirelessApi
    {
        /// <summary>
        /// Null means detection has not run; any non-null list, empty included, is returned as is.
        /// </summary>
        static List<WirelessAdapter> _adapter;

        /// <summary>
        /// Forces the next GetWirelessAdapters call to detect again.
        /// </summary>
        public static void Reset()
        {
            _adapter = null;
        }

        public WirelessAdapterDetector()
        {
            
        }

        /// <summary>
        /// Presets the shared cache for every instance, so GetWirelessAdapters returns this list
        /// without detecting; passing null behaves like Reset.
        /// </summary>
        public WirelessAdapterDetector(List<WirelessAdapter> adapter)
        {
            _adapter = adapter;
        }
        
        /// <summary>
        /// Returns a the list of wireless adapters
        /// </summary>
        ///
        /// <exception type="Intel.PVT.Common.Exceptions.DetectionException">
        /// thrown when an error related to detection occurs. 
        /// </exception>
        ///
        /// <returns>List<WirelessAdapter>, wireless LAN adapters found in the system. </returns>
        public List<WirelessAdapter> GetWirelessAdapters()
        {
            if (_adapter != null)
            {
                return _adapter;
            }
            Logger.Write("In GetWirelessAdapters() ", "Wireless", (int)LogLevel.Debug);
            // The native result is stored first, so if the WMI fallback throws, the empty native
            // list stays cached and later calls return it without retrying.
            _adapter = GetAdapters();
            //
            //If Native WLAN API returns no wifi adapters then 
            //we use WMI to get the same information as a work around.
            //
            if (_adapter.Count == 0)
            {
                Logger.Write("Native WLAN API returned no Wi-Fi devices. Using WMI for secondary WLAN data", "Wireless", (int)LogLevel.Debug);
                _adapter = GetAllWifiAdaptersWmi();
                Logger.Write("Response from GetAllWifiAdaptersWmi(), adapter count: " + _adapter.Count, "Wireless", (int)LogLevel.Debug);
            }

            return _adapter;
        }

        public static List<WirelessAdapter> GetAdapters()
        {
            // These start at zero so the finally block releases only what was actually obtained.
            IntPtr clientHandle = IntPtr.Zero;
            List<WirelessAdapter> returnAdapters = new List<WirelessAdapter>();
            IntPtr interfaceInfo = IntPtr.Zero;
            IntPtr capability = IntPtr.Zero;

            try
            {
                // Throws DetectionException when no known WLAN service exists or it cannot be
                // started, which the catch below turns into an empty list.
                CheckWlanService();
                uint negotiatedVersion = 0;

                Logger.Write("Calling NativeWifi.WlanOpenHandle()", "Wireless", (int)LogLevel.Info);
                // Each native result goes through EvaluateNativeWifiReturnCode, so any nonzero
                // code becomes a DetectionException with the given message.
                EvaluateNativeWifiReturnCode(
                        NativeWifi.WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, ref clientHandle),
                        "Native Wi-Fi WlanOpenHandle failed failed"
                );

                Logger.Write("Calling NativeWifi.WlanEnumInterfaces()", "Wireless", (int)LogLevel.Info);
                EvaluateNativeWifiReturnCode(
                        NativeWifi.WlanEnumInterfaces(clientHandle, IntPtr.Zero, ref interfaceInfo),
                        "Native Wi-Fi WlanEnumInterfaces failed"
                );

                // Copied into managed memory now so the native list buffer can be freed in the
                // finally block.
                WLAN_INTERFACE_INFO_LIST interfaceList = new WLAN_INTERFACE_INFO_LIST(interfaceInfo);
                Logger.Write("Interface list count = " + interfaceList.dwNumberOfItems, "Wireless", (int)LogLevel.Debug);

                for (int i = 0; i < interfaceList.dwNumberOfItems; i++)
                {
                    // A failure for any one interface throws, and the catch discards adapters
                    // already collected, returning an empty list.
                    EvaluateNativeWifiReturnCode(
                            NativeWifi.WlanGetInterfaceCapability(clientHandle, ref interfaceList.InterfaceInfo[i].InterfaceGuid, IntPtr.Zero, ref capability),
                            "Native Wi-Fi WlanGetInterfaceCapability failed"
                    );

                    Logger.Write("Interface Description" + interfaceList.InterfaceInfo[i].strInterfaceDescription, "Wireless", (int)LogLevel.Debug);
                    WLAN_INTERFACE_CAPABILITY interfaceCapability = new WLAN_INTERFACE_CAPABILITY(capability);

                    Logger.Write("Building a list of PHYTypes.", "Wireless", (int)LogLevel.Info);
                    // Values the capability parser did not recognize arrive here as 9.
                    List<PHYType> types = interfaceCapability.dot11PhyTypes.Select(
                                    phyType => (PHYType)Enum.ToObject(typeof(PHYType), phyType)
                    ).ToList();
                    Logger.Write(string.Format("PHYTypes count = {0}", types.Count), "Wireless", (int)LogLevel.Debug);

                    foreach (PHYType type in types)
                    {
                        Logger.Write(string.Format("PHYType = {0}", type.ToString()), "Wireless", (int)LogLevel.Debug);
                    }
                    // Each lookup enumerates every Win32_NetworkAdapter instance again; both match
                    // the interface description exactly against the WMI adapter name and give an
                    // empty string when none matches.
                    string manufacturer = GetManufacturer(interfaceList.InterfaceInfo[i].strInterfaceDescription);
                    Logger.Write(string.Format("Wireless manufacturer name = {0}", manufacturer), "Wireless", (int)LogLevel.Debug);
                    string pnpdeviceID = GetPNPDeviceID(interfaceList.InterfaceInfo[i].strInterfaceDescription);
                    Logger.Write(string.Format("Wireless pnpdeviceID name = {0}", pnpdeviceID), "Wireless", (int)LogLevel.Debug);
                    returnAdapters.Add(
                            new WirelessAdapter(
                                    interfaceList.InterfaceInfo[i].strInterfaceDescription,
                                    manufacturer,
                                    types,
                                    pnpdeviceID
                    )
                );
                    // Freed and zeroed inside the loop so the next interface gets a fresh buffer
                    // and the finally block does not free this one a second time.
                    NativeWifi.WlanFreeMemory(capability);
                    capability = IntPtr.Zero;
                }
                return returnAdapters;
            }
            catch (DetectionException ex)
            {
                Logger.Write(string.Format("Detection exception, ex = {0}", ex.Message), "Wireless", (int)LogLevel.Debug);
                return new List<WirelessAdapter>();
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Unexpected exception during WiFi detection, ex = {0}", ex.Message), "Wireless", (int)LogLevel.Debug);
                return new List<WirelessAdapter>();
            }
            finally
            {
                // Capability is non-zero here only when an exception left the loop between the
                // capability call and its free.
                if (capability != IntPtr.Zero)
                {
                    NativeWifi.WlanFreeMemory(capability);
                }
                if (interfaceInfo != IntPtr.Zero)
                {
                    NativeWifi.WlanFreeMemory(interfaceInfo);
                }
                // A failed close throws DetectionException from inside finally, which leaves the
                // method and replaces any list it was about to return.
                if (clientHandle != IntPtr.Zero)
                {
                    EvaluateNativeWifiReturnCode(NativeWifi.WlanCloseHandle(clientHandle, IntPtr.Zero), "Native wifi WlanCloseHandle failed");
                }
            }
        }

        /// <summary>
        /// Make sure the wlan service is running.
        /// If the service isn't running the wlan API's will not detect
        /// the wifi adapter.
        /// </summary>
        private static void CheckWlanService()
        {
            // Wzcsvc is tried first and Wlansvc only when Wzcsvc is not found; the first one found
            // is the one checked and started.
            ServiceController service = PlatformService.FindService("Wzcsvc", PlatformService.ServiceType.Service) ?? PlatformService.FindService("Wlansvc", PlatformService.ServiceType.Service);
            if (service == null)
            {
                Logger.Write("No known wlan service found on machine.", "Wireless", (int)LogLevel.Info);
                throw new DetectionException("No known wlan service found on machine");
            }
            if (service.Status == ServiceControllerStatus.Running)
            {
                return;
            }
            // Start does not wait for the service, so it is given up to 30 seconds to run before
            // its status is checked.
            service.Start();
            try
            {
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
            catch (System.ServiceProcess.TimeoutException)
            {
            }
            if (service.Status != ServiceControllerStatus.Running)
            {
                Logger.Write(string.Format("Unable to start wlan service, service name = {0}", service.ServiceName), "Wireless", (int)LogLevel.Info);
                throw new DetectionException("Unable to start wlan service, service name = " + service.ServiceName);
            }
        }

        /// <summary>
        /// Evaluate the return code of a native wifi API function and
        /// throw an exception if the result is not ERROR_SUCCESS. 
        /// </summary>
        /// <param name="result">The return tag of a native wifi API function.</param>
        private static void EvaluateNativeWifiReturnCode(uint result, string errorMsg)
        {
            // Appends the code in hexadecimal without a prefix; for example, a result of 1062
            // gives ", result = 426".
            if (result != (uint)NativeWifiError.SUCCESS)
            {
                throw new DetectionException(errorMsg + String.Format(", result = {0:X}", result));
            }
        }

        /// <summary>
        /// When several adapters share the name, the last one's maker wins; a matched instance with
        /// a null Name or Manufacturer throws, which GetAdapters catches and turns into an empty
        /// list.
        /// </summary>
        private static string GetManufacturer(string wlanName)
        {
            string manufacturer = string.Empty;

            using (ManagementClass manClass = new ManagementClass("Win32_NetworkAdapter"))
            {
                Logger.Write(string.Format("GetManufacturer(), wlanName = {0}", wlanName), "WirelessAdapterDetector", (int)LogLevel.Info);
                foreach (ManagementObject obj in manClass.GetInstances().Cast<ManagementObject>().Where(
                                obj => obj["Name"].ToString() == wlanName
                ))
                {
                    manufacturer = obj["Manufacturer"].ToString();
                }
            }
            Logger.Write(string.Format("manufacturer name = {0}", manufacturer), "WirelessAdapterDetector", (int)LogLevel.Info);
            return manufacturer;
        }

        /// <summary>
        /// Same matching as GetManufacturer, returning the PNPDeviceID of the last adapter whose
        /// name matches.
        /// </summary>
        private static string GetPNPDeviceID(string wlanName)
        {
            string pnpdeviceID = string.Empty;

            using (ManagementClass manClass = new ManagementClass("Win32_NetworkAdapter"))
            {
                foreach (ManagementObject obj in manClass.GetInstances().Cast<ManagementObject>().Where(
                                obj => obj["Name"].ToString() == wlanName
                ))
                {
                    pnpdeviceID = obj["PNPDeviceID"].ToString();
                }
            }
            return pnpdeviceID;
        }

        /// <summary>
        /// Keeps adapters whose PhysicalAdapter value reads "true" and whose NetConnectionID is
        /// "wi-fi" or "wifi", both ignoring case; for example "Wi-Fi" matches while "Wi-Fi 2" does
        /// not.
        /// </summary>
        private static List<WirelessAdapter> GetAllWifiAdaptersWmi()
        {
            List<WirelessAdapter> adapterList = new List<WirelessAdapter>();
            ManagementObjectCollection moc = WmiHelper.QueryWmi("root\\CIMV2", @"Win32_NetworkAdapter");
            Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), number of adapters = {0}", moc.Count), "WirelessAdapterDetector", (int)LogLevel.Debug);
            using (moc)
            foreach (ManagementObject mObj in moc)
            using (mObj)
            {
                PropertyData physicalAdapter = mObj.Properties["PhysicalAdapter"];
                PropertyData adapterType = mObj.Properties["NetConnectionID"];
                if ((physicalAdapter.Value != null) && (physicalAdapter.Value.ToString().ToLower().Equals("true")))
                {
                    Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), physicalAdapter = {0}", physicalAdapter.Value.ToString()), "WirelessAdapterDetector", (int)LogLevel.Debug);
                    if (adapterType.Value != null)
                    {
                        if ((adapterType.Value.ToString().ToLower().Equals("wi-fi")) || (adapterType.Value.ToString().ToLower().Equals("wifi")))
                        {
                            Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), adapterType = {0}", adapterType.Value.ToString()), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            // Starts from the empty defaults, so a null WMI property leaves that
                            // field as an empty string; PHY types are never filled on this path,
                            // so the list stays empty.
                            WirelessAdapter wAdapter = new WirelessAdapter();

                            PropertyData Manufacturer = mObj.Properties["Manufacturer"];
                            PropertyData Name = mObj.Properties["Name"];
                            PropertyData PNPDeviceID = mObj.Properties["PNPDeviceID"];

                            if (Manufacturer.Value != null)
                            {
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), Manufacturer = {0}", Manufacturer.Value.ToString()), "WirelessAdapterDetector", (int)LogLevel.Info);
                                wAdapter.Manufacturer = Manufacturer.Value.ToString();
                            }
                            else
                            {
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), Manufacturer is null"), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            }
                            if (Name.Value != null)
                            {
                                wAdapter.Name = Name.Value.ToString();
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), adapter name = {0}", Name.Value.ToString()), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            }
                            else
                            {
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), adapter name is null"), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            }
                            if (PNPDeviceID.Value != null)
                            {
                                wAdapter.PnPDeviceID = PNPDeviceID.Value.ToString();
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), pnpdeviceid = {0}", PNPDeviceID.Value.ToString()), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            }
                            else
                            {
                                Logger.Write(String.Format("In GetAllWifiAdaptersWmi(), pnpdeviceid is null"), "WirelessAdapterDetector", (int)LogLevel.Debug);
                            }
                            adapterList.Add(wAdapter);
                        }
                    }
                }
            }
            Logger.Write(String.Format("Done with GetAllWifiAdaptersWmi()"), "WirelessAdapterDetector", (int)LogLevel.Debug);
            return adapterList;
        }
    }
}
