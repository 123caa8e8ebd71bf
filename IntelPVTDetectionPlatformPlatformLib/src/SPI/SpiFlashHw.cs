/*
 * Implements ISpiFlashApi on the hardware. The constructor gets the shared driver instance and
 * wraps it in a SpiHardwareAccessor. Every override then passes its IPch argument straight to one
 * accessor call and returns that call's result unchanged.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    public class SpiFlashHw : ISpiFlashApi
    {
        private IDriverLibAPI _driverLib;
        private SpiHardwareAccessor spiAccessor;

        public SpiFlashHw()
        {
            _driverLib = GetPvtDriverLibLocally();
            spiAccessor = new SpiHardwareAccessor(_driverLib);
        }

        /// <summary>
        /// Runs inside a tracer scope. If the driver singleton fails its type initialization, the
        /// error is rethrown as a DriverLibException carrying the original message, so constructing
        /// SpiFlashHw fails with that exception type.
        /// </summary>
        private IDriverLibAPI GetPvtDriverLibLocally()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                IDriverLibAPI driverLib = null;

                try
                {
                    driverLib = ManagedDriverLib.Instance;
                }
                catch (System.TypeInitializationException driverLibTypeInitEx)
                {
                    throw new DriverLibException(string.Format("Unable to access driver due to error: {0}", driverLibTypeInitEx.Message));
                }

                return driverLib;
            }
        }

        public override List<byte[]> GetSfdpData(IPch currentPch)
        {
            return spiAccessor.GetAllSfdpRegions(currentPch);
        }

        public override byte[] GetSpiComponentSection(IPch currentPch)
        {
            return spiAccessor.DumpFlashComponentSection(currentPch);
        }

        public override byte[] GetSpiMasterSection(IPch currentPch)
        {
            return spiAccessor.DumpFlashMasterSection(currentPch);
        }

        public override byte[] GetSpiRegionSection(IPch currentPch)
        {
            return spiAccessor.DumpFlashRegionSection(currentPch);
        }

        public override byte[] GetSpiDescriptorMap(IPch currentPch)
        {
            return spiAccessor.DumpDescriptorMapSection(currentPch);
        }

        public override byte GetNumberOfFlashComponents(IPch currentPch)
        {
            return spiAccessor.GetNumberOfFlashComponents(currentPch);
        }

        /// <summary>
        /// GetDeviceJedecData indexes the list returned here and reads three bytes from the chosen
        /// entry, so each entry must hold at least three bytes.
        /// </summary>
        public override List<byte[]> GetAllJedecIdData(IPch currentPch)
        {
            return spiAccessor.IssueJedecIdOpcodeAllDevices(currentPch);
        }
    }
}
