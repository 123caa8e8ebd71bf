/*
 * Holds one process-wide IMmio that every caller shares, created on the first MakeMmio call either
 * as a hardware reader or as a simulator built from the four register lists. Later calls of either
 * overload return that first instance unchanged, so the choice between hardware and simulation is
 * fixed until Reset clears it.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Factory to return an IMMIO interface implementation either for simulation or reading from hardware
    /// </summary>
    public class MmioFactory
    {
        private static IMmio _mmio;

        /// <summary>
        /// Here for testing purposes to allow tests to re-init between tests
        /// </summary>
        public static void Reset()
        {
            // Clearing the field lets the next MakeMmio call choose hardware or simulation again.
            _mmio = null;
        }

        /// <summary>
        /// Make an IMMIO to read from hardware
        /// </summary>
        /// <returns>An instance of IMMIO to read from hardware</returns>
        public static IMmio MakeMmio()
        {
            if (_mmio != null)
                return _mmio;

            _mmio = new MmioHw();
            Logger.Write("All MMIO calls set to reading from hardware", "Simulator", 3);
            return _mmio;

        }

        /// <summary>
        /// Make an IMMIO to simulate reads using a simulation input xml file
        /// </summary>
        /// <param name="txtData"></param>
        /// <param name="processorMmioRegisters"></param>
        /// <param name="chipsetMmioRegisters"></param>
        /// <param name="fitTable"></param>
        /// <returns>An instance of IMMIO simulation implementation</returns>
        public static IMmio MakeMmio(List<Mmio> txtData,
                                    List<Mmio> processorMmioRegisters,
                                    List<Mmio> chipsetMmioRegisters,
                                    List<Mmio> fitTable)
        {
            // If the hardware reader was made first, the simulation lists passed here are ignored.
            if (_mmio != null)
                return _mmio;

            // The lists are merged in this order and MmioSim keeps the first value it sees for
            // each byte address, so a TXT entry overrides a processor, chipset or FIT entry that
            // covers the same byte.
            var allOfTheMmioData = new List<Mmio>();
            allOfTheMmioData.AddRange(txtData);
            allOfTheMmioData.AddRange(processorMmioRegisters);
            allOfTheMmioData.AddRange(chipsetMmioRegisters);

            allOfTheMmioData.AddRange(fitTable);
            _mmio = new MmioSim(allOfTheMmioData);
            Logger.Write(string.Format("Simulating MMIO calls: Sim input contains {0} chipset, {1} processor, {2} TXT register values, and {3} FIT values.",
                chipsetMmioRegisters.Count, processorMmioRegisters.Count, txtData.Count, fitTable.Count), "Simulator", 3);
            return _mmio;
        }
    }
}
