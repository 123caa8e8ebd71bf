/*
 * Lists the machine's network adapters by asking the platform library for its NIC devices and
 * copying each into a NICAdapter. The device and subsystem ids are pulled from the hardware id
 * string, while description, driver state, driver version and MAC address are copied as given. Any
 * failure yields an empty list, which is logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class for calling into NIC Lib to get information. The logic is
    /// based off the DxDiag NIC code.
    /// </summary>
    public class NicInfoHW : INic
    {
       
        //DXDIAG CODE
        private static List<NICAdapter> _adapters;

        /// <summary>
        /// Each call rebuilds the list and stores it in the shared static field, replacing whatever
        /// an earlier call stored.
        /// </summary>
        public List<NICAdapter> GetNICAdapters()
        {
            _adapters = BuildAdaptersList();
            return _adapters;
        }

        /// <summary>
        /// Method to build a list of NICAdapter items.
        /// </summary>
        /// <returns>List of NIC adapters.</returns>
        private static List<NICAdapter> BuildAdaptersList()
        {
            // The patterns need upper-case hex digits and take the first four after the tag, so a
            // hardware id containing DEV_1A2B&SUBSYS_3C4D5E6F gives Device 0x1A2B and SubFunction
            // 0x3C4D; with no match the field keeps its default.
            Regex findDeviceRegex = new Regex("DEV_([0-9A-F]{4})");
            Regex subSysRegex = new Regex("SUBSYS_([0-9A-F]{4})");

            try
            {
                List<NICAdapter> adapters = new List<NICAdapter>();

                foreach (NicDevice nicDevice in ((Chuck.IPlatformLib)Chuck.Platform.PlatformLib.Instance).GetNicDevices())
                {
                    NICAdapter adapterTemp = new NICAdapter();
                    adapterTemp.Description = nicDevice.Description;

                    Match findDeviceMatch = findDeviceRegex.Match(nicDevice.HwID);
                    if (findDeviceMatch.Success)
                    {
                        string device = findDeviceMatch.Groups[1].Value;
                        adapterTemp.Device = ushort.Parse(device, NumberStyles.HexNumber);
                    }

                    Match subSysMatch = subSysRegex.Match(nicDevice.HwID);
                    if (subSysMatch.Success)
                    {
                        string subfunction = subSysMatch.Groups[1].Value;
                        adapterTemp.SubFunction = ushort.Parse(subfunction, NumberStyles.HexNumber);
                    }

                    adapterTemp.DriverEnabled = nicDevice.DriverEnabled;
                    adapterTemp.DriverVersion = nicDevice.DriverVersion;
                    adapterTemp.MACAddress = nicDevice.MACAddress;
                    adapters.Add(adapterTemp);
                }

                return adapters;
            }
            catch (Exception ex)
            {
                // An exception from any device discards the adapters already built, since an empty
                // list is returned instead.
                Logger.Write("NicApi detection exception, ex = " + ex.Message, "NicInfoHW", 1);
                return new List<NICAdapter>();
            }
        }

      
    }
}
