/*
 * Reports on the integrated graphics device in two ways. The register-based properties read its
 * PCI configuration and the host bridge's capability register through an IPciExpressCfg. The
 * driver properties find the adapter through WMI and then through the SetupDi device list.
 * GetIntegratedGraphicsDevice picks the first video controller whose manufacturer names Intel and
 * matches its WMI description to a device description. IsIGFxDriverEnabled and
 * IntegratedGraphicsDriverVersion depend on it and fall back to false or an empty string. Dispose
 * unloads the shared driver library, whichever constructor was used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.SetupDi;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace Intel.PVT.Detection.Platform.PlatformLib.Graphics
{
    /// <summary>
    /// This class contains methods to get the registered driver
    /// for integrated graphics
    /// </summary>
    public class GraphicsAdapters : IDisposable
    {
        /// <summary>
        /// CAPID0_A register offset
        /// </summary>
        private const int REG_OFFSET_CAPID0_A = 0xe4;

        /// <summary>
        /// IGD bit offset in CAPID0_A register
        /// </summary>
        private const int BIT_OFFSET_CAPID0_A = 11;

        /// <summary>
        /// PCI Express configuration info
        /// </summary>
        private IPciExpressCfg _pciExpressCfg;

        /// <summary>
        /// BDF of Host Bridge
        /// </summary>
        private readonly BdfEx HOST_BRIDGE_BDF = new BdfEx(0, 0, 0);

        /// <summary>
        /// BDF of IGFX
        /// </summary>
        private readonly BdfEx IGFX_BDF = new BdfEx(0, 2, 0);   //IGD1

        public GraphicsAdapters()
        {
            // Builds a hardware config reader on the shared driver library, which parses the MCFG
            // table here and throws if the table is missing or has a bad checksum.
            _pciExpressCfg = new PciExpressCfgHw(ManagedDriverLib.Instance);
        }

        /// <summary>
        /// Constructor that takes in pci express configuration info
        /// </summary>
        /// <param name="pciExpressCfg"></param>
        public GraphicsAdapters(IPciExpressCfg pciExpressCfg)
        {
            _pciExpressCfg = pciExpressCfg;
        }

        #region IGraphicsDevice

        public bool IsIGfxEnabled
        {
            get
            {
                // Offset 4 is the command register; its 16-bit value goes to
                // PciExDevice.IsCommandRegSetToDisabled, and the device counts as enabled whenever
                // that returns false.
                ushort commandReg = _pciExpressCfg.GetPciRegVal16(IGFX_BDF, 4);
                return !(PciExDevice.IsCommandRegSetToDisabled(commandReg));
            }
        }

        public bool IsIGfxSupported
        {
            // Reads the host bridge's CAPID0_A DWORD and isolates bit 11; supported means the bit
            // is 0, so a value of 0x00000800 reports false and 0 reports true.
            get { return ((_pciExpressCfg.GetPciRegVal32(HOST_BRIDGE_BDF, REG_OFFSET_CAPID0_A) >>
                           BIT_OFFSET_CAPID0_A) & 1) == 0; }
        }

        public bool IsUsable
        {
            get
            {
                // A vendor ID at offset 0 that IsValidVendorId accepts means something answers at
                // IGFX_BDF.
                ushort vendorId = _pciExpressCfg.GetPciRegVal16(IGFX_BDF, 0);
                return PciExDevice.IsValidVendorId(vendorId);
            }
        }

        /// <summary>
        /// This method returns if the IGFX driver is enabled in the device manager or not
        /// </summary>
        public bool IsIGFxDriverEnabled
        {
            get
            {
                Device io = GetIntegratedGraphicsDevice();

                if (null != io)
                {                 
                    return io.GetDriverEnabled();
                }

                return false;
            }
        }

        /// <summary>
        /// This method returns the driver version for integrated Graphics driver
        /// </summary>
        public string IntegratedGraphicsDriverVersion
        {
            get
            {
                Device io = GetIntegratedGraphicsDevice();

                if (null != io)
                {
                    return io.GetDriverVersion();
                }

                return string.Empty;
            }
        }


        public Device GetIntegratedGraphicsDevice()
        {
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            ObjectQuery query = new SelectQuery("Win32_VideoController");
            ManagementObjectCollection objectCollection;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                objectCollection = searcher.Get();
            }
            string gpuName = string.Empty;

            //Find GPU Device Name
            using (objectCollection)
            foreach (ManagementObject managementObject in objectCollection)
            using (managementObject)
            {
                // The match is whole-word and case-sensitive: "Intel Corporation" passes, while
                // "Intelligent" or "intel" does not. The first matching controller in WMI order is
                // used and any later Intel adapters are ignored.
                if (Regex.IsMatch(Convert.ToString(managementObject.Properties["AdapterCompatibility"].Value), @"\b(Intel)\b"))
                {
                    gpuName = Convert.ToString(managementObject.Properties["Description"].Value);
                    break;
                }
            }
            // Work around if WMI Description tag does not return a GPU
            if (gpuName == string.Empty)
            {
                Logger.Write("No Intel GPU found");
                return null;
            }

            // The SetupDi description must equal the WMI Description exactly, including case. No
            // match is logged and returned as null, which the driver properties turn into false or
            // an empty string.
            Device device = Device.GetAllDevices().FirstOrDefault(dev => dev.GetDescription().Equals(gpuName));
            if (device == null)
            {
                Logger.Write(string.Format("Device class doesnt match gpu name provided by WMI {0}", gpuName));
            }
            return device;
        }

        public void Dispose()
        {
            try
            {
                // Unloads the driver library even when this instance was given its own
                // IPciExpressCfg, and logs any failure instead of rethrowing it, so a failed
                // unload does not escape Dispose.
                ManagedDriverLib.ForceUnload();
            }
            catch (Exception exc)
            {
                Logger.Write("IntegratedGraphics.Dispose error, ex = " + exc.Message, "Graphics", 1);
            }
        }

        /// <summary>
        /// WMI Query class used to query graphics device.
        /// AdapterCompatibility returns the manufacturer of this device
        /// Description returns the model of the device
        /// </summary>
        /// <returns></returns>
        public List<GraphicsAdapter> GetAllGraphicsDevices()
        {
            var gfxAdapters = new List<GraphicsAdapter>();
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            ObjectQuery query = new SelectQuery("Win32_VideoController");
            ManagementObjectCollection objectCollection;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                objectCollection = searcher.Get();
            }

            string gpuName;
            //Find GPU Device Name
            List<Device> setupDevices = Device.GetAllDevices();
            // The SetupDi device list is fetched once before the loop and reused for every
            // controller. Unlike GetIntegratedGraphicsDevice, this keeps adapters from any
            // manufacturer.
            using (objectCollection)
            foreach (ManagementObject managementObject in objectCollection)
            using (managementObject)
            {
                gpuName = Convert.ToString(managementObject.Properties["Description"].Value);
                // Controllers with an empty Description, or with no SetupDi device of the same
                // description, are left out, so the result can be shorter than the WMI list or
                // empty.
                if (gpuName != string.Empty)
                {
                    Device device = setupDevices.FirstOrDefault(dev => dev.GetDescription().Equals(gpuName));
                    if (device != null)
                    {
                        // Model comes from the SetupDi description, which here equals the WMI
                        // Description, and Manufacturer comes from AdapterCompatibility.
                        gfxAdapters.Add(new GraphicsAdapter(Convert.ToString(managementObject.Properties["AdapterCompatibility"].Value), device.GetDescription()));
                    }
                }
            }

            return gfxAdapters;
        }

        /// <summary>
        /// A plain holder; the parameterless constructor leaves both fields null.
        /// </summary>
        public class GraphicsAdapter
        {
            public string Manufacturer;
            public string Model;

            public GraphicsAdapter()
            {

            }

            public GraphicsAdapter(string manf, string model)
            {
                this.Manufacturer = manf;
                this.Model = model;
            }
        }
        #endregion
    }
}
