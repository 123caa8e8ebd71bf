/*
 * Enumerates simulated PCI Express devices from DetectionEngine.SimulationInput.PciDevices instead
 * of scanning hardware, wrapping each recorded address in a PciExDevice bound to the configured
 * IPciExpressCfg. Enumeration runs at construction, and again from GetPciDataTables whenever the
 * base device list is empty. Each run also rebuilds the list of raw config byte arrays that
 * GetPciDataTables returns.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    class PciExEnumeratorSim : PciExEnumerator
    {
        private List<byte[]> _dataTables = new List<byte[]>();
        /// <summary>
        /// Field initialisers run before either constructor body, so SimulationInput must already
        /// be loaded when this class is created.
        /// </summary>
        private readonly List<PCIDevice> _simulatedInputPciDevices = DetectionEngine.SimulationInput.PciDevices;

        public PciExEnumeratorSim(IPciExpressCfg cfg)
        {
            // _cfg is assigned before Enumerate so that every PciExDevice is built over this
            // config source.
            _cfg = cfg;
            if (IsDevlistEmpty)
            {
                Enumerate();
            }
        }

        public PciExEnumeratorSim()
        {
            if (IsDevlistEmpty)
            {
                Enumerate();
            }
        }

        protected override void EnumeratePciExConfigSpace()
        {
            _devList.Clear();
            foreach (PCIDevice dev in _simulatedInputPciDevices)
            {
                PciExDevice dut = new PciExDevice(new BdfEx(dev.Segment, dev.Bus, dev.Device, dev.Function), _cfg);

                // Devices the base class reports as duplicates are left out of _devList.
                if (!IsDuplicateDevice(dut))
                    _devList.Add(dut);
            }
            Logger.Write(string.Format("PciExEnumeratorHw enumerated {0} devices from the simulation input", _devList.Count), GetThisModuleString, (int)PvtLogLevel.Info);

            // The tables come from every input device in input order, including any left out of
            // _devList above.
            _dataTables = InitDataTables();
        }

        public override IList<byte[]> GetPciDataTables(ICpu cpu)
        {
            // An enumeration that found nothing is retried on each call, and each retry also
            // rebuilds _dataTables.
            if (IsDevlistEmpty)
            {
                Enumerate();
            }
            return _dataTables;
        }

        private List<byte[]> InitDataTables()
        {
            List<byte[]> dataList = new List<byte[]>(_devList.Count);

            foreach (PCIDevice dev in _simulatedInputPciDevices)
            {
                dataList.Add(dev.Data.Bytes);
            }
            return dataList; //Return byte[] references
        }

        #region Properties

        protected override string GetPciDumpTypeString
        {
            get { return "Simulated PciExEnumerator"; }
        }

        /// <summary>
        /// Used as the log category for this module's messages, such as the device count logged
        /// after enumeration.
        /// </summary>
        protected override string GetThisModuleString
        {
            get { return "PciExEnumeratorSim"; }
        }

        #endregion
    }
}
