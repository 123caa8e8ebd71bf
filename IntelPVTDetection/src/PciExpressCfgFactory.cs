/*
 * Keeps one shared IPciExpressCfg for reading PCI Express configuration space. The first call
 * picks either a live PciExpressCfgHw over the driver library or a PciExpressCfgSim over recorded
 * devices and an MCFG table, and that choice holds until Reset. GetPvtDriverLib supplies the
 * driver for the live path and turns a failure to initialise it into a DriverLibException.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class PciExpressCfgFactory
    {
        private static IPciExpressCfg _pciExCfg;

        public static void Reset()
        {
            _pciExCfg = null;
        }

        public static IPciExpressCfg MakePciEx()
        {
            if (_pciExCfg != null)
                return _pciExCfg;
            _pciExCfg = new PciExpressCfgHw(GetPvtDriverLib());
            Logger.Write("PciExpress set to reading from hardware, ACPI table MCFG also read from hardware", "Simulator", 3);
            return _pciExCfg;
        }

        public static IPciExpressCfg MakePciEx(List<PCIDevice> theDevices, McfgTable mcfg)
        {
            if (_pciExCfg != null)
                return _pciExCfg;
            // The PciExpressCfgSim constructor checks the MCFG checksum, so a bad table throws
            // here and leaves the cache empty for a later attempt.
            _pciExCfg = new PciExpressCfgSim(theDevices, mcfg);
            Logger.Write(string.Format("Simulating PCI config space: input contains {0} unique functions", theDevices.Count), "Simulator", 3);
            return _pciExCfg;
        }

        public static IDriverLibAPI GetPvtDriverLib()
        {
            // The Tracer records entry and exit under 'DetectionLibFactory' and is disposed even
            // when the exception below is thrown.
            using (Tracer loggingTracer = new Tracer("DetectionLibFactory"))
            {
                IDriverLibAPI pvtDriverLib = null;

                try
                {
                    // If the driver singleton fails during type initialisation, its message is
                    // rewrapped so that callers only have to handle DriverLibException.
                    pvtDriverLib = ManagedDriverLib.Instance;
                }
                catch (System.TypeInitializationException e)
                {
                    throw new DriverLibException("Unable to access driver due to error: " + e.Message);
                }
                return pvtDriverLib;
            }
        }
    }
}
