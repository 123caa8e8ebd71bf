/*
 * Wraps Windows SetupAPI so callers can list the devices that are present and query each one's
 * registry properties, installed driver version and started state. GetDevices opens one device
 * information set and enumerates it by index. It creates a Device for each entry, which keeps the
 * shared set handle and its own SP_DEVINFO_DATA, and every instance method passes that pair back
 * to SetupAPI. GetRegistryProperty is the shared two-call reader behind the description, driver
 * key and hardware ID getters. GetDevicesMatchingHwId filters the full device list by a substring
 * of each hardware ID.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.SetupDi
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;
    using Intel.PVT.Common.Exceptions;
    using Microsoft.Practices.EnterpriseLibrary.Logging;

    /// <summary>
    /// Device Class - Wrapper around SetupDi functions
    /// </summary>
    public class Device
    {
        private const string THIS_MODULE = "SetupDi.Device";
        private const int High = 1;
        private const int Interm = 2;
        /// <summary>
        /// Set on the install parameters so that building the driver list covers the installed
        /// driver, including drivers that would otherwise be excluded.
        /// </summary>
        private const uint DI_FLAGSEX_ALLOWEXCLUDEDDRVS = 0x00000800;
        private const uint DI_FLAGSEX_INSTALLEDDRIVER = 0x04000000;
        /// <summary>
        /// Devnode status bit that GetDriverEnabled tests to decide whether the device counts as
        /// started.
        /// </summary>
        private const uint DN_STARTED = 0x00000008;
        /// <summary>
        /// Shared by every Device created in the same GetDevices call, because they all belong to
        /// one device information set.
        /// </summary>
        private readonly IntPtr _hdevInfo = IntPtr.Zero;      // the handle to the device
        /// <summary>
        /// Identifies this device inside the set and is passed by ref to each SetupAPI call.
        /// </summary>
        private Pinvoke.SP_DEVINFO_DATA _devInfo;      // the structure for this device

        #region Static Public Methods
        /// <summary>
        /// Fetch an instance of every device connected to this machine.
        /// Device.Description.stringValue will be something like: Intel(R) Bay Trail SPI Controller - 0F0E
        /// </summary>
        /// <returns>List of every device on this machine.</returns>
        public static List<Device> GetAllDevices()
        {
            // Converts each enum flag to its numeric value and ORs them, asking for present
            // devices of every class.
            UInt32 classFlags = (UInt32)(Pinvoke.DiGetClassFlags.DIGCF_PRESENT.GetHashCode()
                                  | Pinvoke.DiGetClassFlags.DIGCF_ALLCLASSES.GetHashCode());

            // Guid.Empty is passed because the all-classes flag makes the class filter unused.
            return (GetDevices(Guid.Empty, classFlags));
        }
        #endregion

        #region private object methods

        /// <summary>
        /// Constructs a Device which is an object of interest, filled with the hardware ID
        /// We need to initialize the Device object with the device info handle and generate a device info for the device.  See the only instantiation of this object in this file.
        /// </summary>
        /// <param name="hdevInfo">The handle to the PCI/PCIe bus (device information set)</param>
        /// <param name="devInfo">The device that is identified by the hardware ID in this object</param>
        private Device(IntPtr hdevInfo, Pinvoke.SP_DEVINFO_DATA devInfo)
        {
            _hdevInfo = hdevInfo;
            _devInfo = devInfo;
        }
        #endregion

        #region private object methods
        /// <summary>
        /// private Constructor namespaced for static methods
        /// </summary>
        private Device()
        {
        }

        /// <summary>
        /// create a list of Device objects of this type that our static methods will return (as opposed to just a list of IDs)
        /// </summary>
        /// <param name="guid">the class guid to look for</param>
        /// <param name="flags">flags to pass to the System Setup Functions</param>
        /// <returns>list of devices</returns>
        // ReSharper disable once RedundantNameQualifier
        internal static List<Device> GetDevices(System.Guid guid, uint flags)
        {
            var devices = new List<Device>();

            // A single set handle is opened here and then handed to every Device built from it.
            IntPtr hdevInfo = Pinvoke.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, flags);

            // -1 is the failure handle value that SetupDiGetClassDevs returns.
            if (hdevInfo == new IntPtr(-1))
            {
                throw new DetectionException("Device.GetDevices Failed to GetClassDevs");
            }

            for (uint memberIndex = 0; ; memberIndex++)
            {
                var devInfo = new Pinvoke.SP_DEVINFO_DATA();
                {
                    // cbSize must be set on each fresh structure before enumeration, or SetupAPI
                    // rejects it.
                    devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);
                }

                // Each index fills one SP_DEVINFO_DATA for the device at that position in the set.
                Pinvoke.SetupDiEnumDeviceInfo(hdevInfo, memberIndex, ref devInfo);

                // The loop ends only when the last Win32 error after the call equals
                // ERROR_NO_MORE_ITEMS; any other result adds a Device for that index.
                if (Marshal.GetLastWin32Error() == Pinvoke.ERROR_NO_MORE_ITEMS)
                {
                    break;
                }

                // else it must be a working dev node: move on
                devices.Add(new Device(hdevInfo, devInfo));
            }

            return devices;
        }

        /// <summary>
        /// Wrapper around Setupdi call SetupDiGetDeviceRegistryProperty.
        /// Reads a registry property of the device and converts it to the requested type.
        /// </summary>
        /// <typeparam name="T">The type of the property requested</typeparam>
        /// <param name="property">SPDRP_ defined value</param>
        /// <param name="value">Value that of the device that the key refers to</param>
        /// <returns>true if retrieved</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands"), SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Runtime.InteropServices.Marshal.GetLastWin32Error")]
        internal bool GetRegistryProperty<T>(UInt32 property, out T value)
        {
            Type typeOfT = typeof(T);
            UInt32 regType;
            // value starts at default(T), so callers get null for string and Guid.Empty on any
            // false return.
            value = default(T);

            // call to get the size of the required buffer

            UInt32 requiredSize;
            byte[] buffer;
            // First call passes no buffer to learn the size: ERROR_INSUFFICIENT_BUFFER is the
            // expected outcome, and ERROR_INVALID_DATA means the device lacks this property.
            if (!Pinvoke.SetupDiGetDeviceRegistryProperty(_hdevInfo, ref _devInfo, property, out regType, null, 0, out requiredSize))
            {
                var err = Marshal.GetLastWin32Error();
                switch (err)
                {
                    case Pinvoke.ERROR_INVALID_DATA:
                        return false;
                    case Pinvoke.ERROR_INSUFFICIENT_BUFFER:
                        break;
                    default:
                        string otherMsg = string.Format("SetupDiGetDeviceRegistryProperty call to get property {0:X} buffersize failed.  Error = {1}", property, err);
                        Logger.Write(otherMsg, THIS_MODULE, Interm);
                        return false;
                }
            }
            // A zero size returns false, so no empty buffer ever reaches the second call.
            if (requiredSize > 0)
            {
                buffer = new byte[(int)requiredSize];
            }
            else
            {
                string msg = string.Format("SetupDiGetDeviceRegistryProperty call to get property {0:X} returns empty buffer", property);
                Logger.Write(msg, THIS_MODULE, Interm);
                return false;
            }

            // Second call fills the buffer; regType reports the registry type used to pick the
            // conversion below.
            if (!Pinvoke.SetupDiGetDeviceRegistryProperty(_hdevInfo, ref _devInfo, property, out regType, buffer, requiredSize, out requiredSize))
            {
                int err = Marshal.GetLastWin32Error();
                string errMsg = string.Format("SetupDiGetDeviceRegistryProperty call to get property value failed.  Error = {0}", err);
                Logger.Write(errMsg, THIS_MODULE);
                return false;
            }

            /* Convert buffer to value of type T */
            if (typeOfT == typeof(string))
            {
                switch (regType)
                {
                    case Pinvoke.RegType.REG_SZ:
                    case Pinvoke.RegType.REG_MULTI_SZ:
                        // Decodes UTF-16 and trims only leading and trailing NULs. For
                        // REG_MULTI_SZ the NULs between strings remain, so all entries are kept in
                        // one string.
                        string retString = Encoding.Unicode.GetString(buffer);
                        retString = retString.Trim((char)0x0);
                        value = (T)(object)retString;
                        break;
                    default:
                        throw new DetectionException("Registry key is not a string type");
                }
            }
            else if (typeOfT == typeof(Guid))
            {
                // A Guid needs exactly 16 bytes of REG_BINARY; anything else throws rather than
                // returning false.
                if (requiredSize != 16 || regType != Pinvoke.RegType.REG_BINARY)
                {
                    throw new DetectionException("Registry key is not a guid type");
                }
                var retVal = new Guid(buffer);
                value = (T)(object)retVal;
            }
            else
            {
                // Only string and Guid are supported; any other T throws after the property has
                // already been read.
                throw new DetectionException("Invalid type for generic call GetRegistryProperty<T>()");
            }

            return true;
        }

        /// <summary>
        /// This call is for the cleaning function, when we want to see the driver description before we try to clean it
        /// </summary>
        /// <returns>a string of information about the device in the windows device manager, as it relates to the driver</returns>
        // ReSharper disable once InconsistentNaming
        public string GetDescription()
        {
            string description;
            // Prefers the friendly name and falls back to the device description when the friendly
            // name is missing or empty.
            if (!GetRegistryProperty(Pinvoke.SPDRP_FRIENDLYNAME, out description) || description == string.Empty)
            {
                if (!GetRegistryProperty(Pinvoke.SPDRP_DEVICEDESC, out description))
                {
                    // If both lookups fail the result is empty rather than null.
                    description = string.Empty;       // no need to throw here
                }
            }

            return description;
        }

        /// <summary>
        /// This call is for the cleaning/removal of the driver - so that we can use SetupDiSetupInstallParameters to 
        /// ask it more about the driver
        /// </summary>
        /// <returns>a string that is the driver location</returns>
        internal string GetDriverLocation()
        {
            string driverLocation;
            // Unlike the other getters, a missing driver key throws DetectionException after
            // logging.
            if (!GetRegistryProperty(Pinvoke.SPDRP_DRIVER, out driverLocation))
            {
                Logger.Write("Device.DriverLocation error: unable to get driver location.", THIS_MODULE, High);
                throw new DetectionException("Device.DriverLocation error: unable to get driver location.");
            }

            return driverLocation;
        }

        /// <summary>
        /// Fetch the hw id for a device object
        /// </summary>
        /// <returns>the hardware ID we retrieved</returns>
        internal string GetHwId()
        {
            string hwId;
            if (!GetRegistryProperty(Pinvoke.SPDRP_HARDWAREID, out hwId))
            {
                // Reads the last Win32 error left by the property calls. ERROR_INVALID_DATA means
                // there is no hardware ID, and the result becomes empty.
                if (Marshal.GetLastWin32Error() == Pinvoke.ERROR_INVALID_DATA)
                {
                    hwId = string.Empty; // Empty - don't print this
                }
                else
                {
                    // On other failures hwId keeps the null set by GetRegistryProperty, which is
                    // why GetDevicesMatchingHwId checks for null.
                    Logger.Write("Device HWID not found.");
                }
            }

            return hwId;
        }

        /// <summary>
        /// Gets the version of the driver installed for this device
        /// </summary>
        /// <returns>Unified driver version of form: [10.2.0.1038]</returns>
        public string GetDriverVersion()
        {
            // Every failure path returns this empty string, so empty means the version could not
            // be read.
            string driverVersion = string.Empty;
            Pinvoke.SP_DEVINSTALL_PARAMS devParams = new Pinvoke.SP_DEVINSTALL_PARAMS();
            devParams.cbSize = (uint)Marshal.SizeOf(devParams);
            Pinvoke.SP_DRVINFO_DATA driverInfo = new Pinvoke.SP_DRVINFO_DATA();
            driverInfo.cbSize = (uint)Marshal.SizeOf(driverInfo);

            if (!Pinvoke.SetupDiGetDeviceInstallParams(_hdevInfo, ref _devInfo, ref devParams))
            {
                int err = Marshal.GetLastWin32Error();
                Logger.Write(string.Format("SetupDiGetDeviceInstallParams returned false.  Error = {0}", err), THIS_MODULE);
                return driverVersion;
            }

            // Install parameters must be read and written back with these flags before
            // SetupDiBuildDriverInfoList, so the driver list reflects the installed driver.
            devParams.FlagsEx |= DI_FLAGSEX_INSTALLEDDRIVER | DI_FLAGSEX_ALLOWEXCLUDEDDRVS;
            if (Pinvoke.SetupDiSetDeviceInstallParams(_hdevInfo, ref _devInfo, ref devParams))
            {
                if (!Pinvoke.SetupDiBuildDriverInfoList(_hdevInfo, ref _devInfo, Pinvoke.SPDIT_CURRENTDRIVER))
                {
                    int err = Marshal.GetLastWin32Error();
                    Logger.Write(string.Format("SetupDiBuildDriverInfoList returned false.  Error = {0}", err), THIS_MODULE);
                    return driverVersion;
                }

                // Takes only the first entry, index 0, of the current-driver list.
                if (!Pinvoke.SetupDiEnumDriverInfo(_hdevInfo, ref _devInfo, Pinvoke.SPDIT_CURRENTDRIVER, 0, ref driverInfo))
                {
                    int err = Marshal.GetLastWin32Error();
                    Logger.Write(string.Format("SetupDiEnumDriverInfo returned false.  Error = {0}", err), THIS_MODULE);
                    return driverVersion;
                }

                UInt64 driverVersionRaw = driverInfo.DriverVersion;
                // Splits the 64-bit value into four 16-bit fields, high to low; 0x000A00020000040E
                // becomes "10.2.0.1038".
                driverVersion = new Version((int)((driverVersionRaw >> 48) & 0xFFFF), (int)((driverVersionRaw >> 32) & 0xFFFF), (int)((driverVersionRaw >> 16) & 0xFFFF), (int)(driverVersionRaw & 0xFFFF)).ToString();
                Logger.Write(string.Format("Found driver version {0} using SetupDi.", driverVersion), THIS_MODULE);
            }

            return driverVersion;
        }

        /// <summary>
        /// Is the driver enabled for this device?
        /// </summary>
        /// <returns>a bool indicating whether or not the device is enabled in the OS</returns>
        public bool GetDriverEnabled()
        {
            bool driverEnabled = false;
            Pinvoke.SP_DEVINFO_LIST_DETAIL_DATA devInfoListDeatilData = new Pinvoke.SP_DEVINFO_LIST_DETAIL_DATA();
            devInfoListDeatilData.cbSize = (uint)Marshal.SizeOf(devInfoListDeatilData);

            // The list detail supplies the machine handle that CM_Get_DevNode_Status_Ex needs for
            // this set.
            if (Pinvoke.SetupDiGetDeviceInfoListDetail(_hdevInfo, ref devInfoListDeatilData))
            {
                Logger.Write("SetupDiGetDeviceInfoListDetail returned true.", THIS_MODULE);
                UInt32 devNodeStatus = 0;
                UInt32 problemNumber = 0;
                if (Pinvoke.CM_Get_DevNode_Status_Ex(ref devNodeStatus, ref problemNumber, _devInfo.DevInst, 0, devInfoListDeatilData.RemoteMachineHandle) == 0)  // CR_SUCCESS
                {
                    // Only the started bit decides the result; the problem number is logged but
                    // does not affect it.
                    if ((devNodeStatus & DN_STARTED) != 0)
                    {
                        driverEnabled = true;
                    }

                    Logger.Write(string.Format("CM_Get_DevNode_Status_Ex returned.  devNodeStatus = {0:X}, ProblemNumber = {1:X}.  Driver is {2}enabled.", devNodeStatus, problemNumber, driverEnabled ? string.Empty : "not "), THIS_MODULE);
                }
            }
            else
            {
                int err = Marshal.GetLastWin32Error();
                Logger.Write(string.Format("SetupDiGetDeviceInfoListDetail call failed.  Error = {0}", err), THIS_MODULE);
            }

            // false covers both a device that has not started and a status that could not be read.
            return driverEnabled;
        }
        #endregion

        /// <summary>
        /// Gets a list of Device objects that are matched by the passed in string.
        /// </summary>
        /// <param name="hwId">Hardware ID to be used in comparison.</param>
        /// <returns>List of Device that matches the hardware ID signature.</returns>
        public static List<Device> GetDevicesMatchingHwId(string hwId)
        {
            // Enumerates every present device on each call, so the cost grows with the number of
            // devices on the machine.
            List<Device> initialDeviceList = GetAllDevices();

            List<Device> matchedDeviceList = new List<Device>();

            foreach (Device currentDevice in initialDeviceList)
            {
                string currentHwId = currentDevice.GetHwId();
                // Ordinal, case-sensitive substring test; because a multi-string hardware ID keeps
                // all its entries, a match in any entry selects the device.
                if (currentHwId != null && currentHwId.Contains(hwId))
                {
                    matchedDeviceList.Add(currentDevice);
                }
            }

            return matchedDeviceList;
        } // Return Devices matching the passed in hwId
    }
}
