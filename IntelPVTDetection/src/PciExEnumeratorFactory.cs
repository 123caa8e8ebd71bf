/*
 * Keeps one shared IPciExEnumerator. The first call picks either the hardware enumerator or the
 * simulated one, both built over DetectionEngine.PciExpressCfg, and later calls return that same
 * object until Reset. The simulated enumerator takes its devices from
 * DetectionEngine.SimulationInput.
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    internal class PciExEnumeratorFactory
    {
        private static IPciExEnumerator _pciExEnum;

        public static void Reset()
        {
            _pciExEnum = null;
        }

        public static IPciExEnumerator MakePciExEnumerator()
        {
            if (_pciExEnum != null)
                return _pciExEnum;
            _pciExEnum = new PciExEnumeratorHw(DetectionEngine.PciExpressCfg);
            Logger.Write("PciExEnumeratorHw set to reading from hardware", "Simulator", 3);
            return _pciExEnum;
        }

        public static IPciExEnumerator MakePciExEnumerator(List<PCIDevice> theDevices)
        {
            if (_pciExEnum != null)
                return _pciExEnum;
            // The config source is read from DetectionEngine at this moment and fixed into the
            // enumerator, whose constructor may enumerate at once.
            _pciExEnum = new PciExEnumeratorSim(DetectionEngine.PciExpressCfg);
            //new PCI Enumerator of simulation pci devices is created and used
            Logger.Write("Simulating PciExEnumeratorHw", "Simulator", 3);
            return _pciExEnum;
        }
    }
}
